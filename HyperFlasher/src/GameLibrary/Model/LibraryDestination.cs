/*
 * Enumeration with two values, Local and Remote, naming a library destination.
 */
namespace HyperFlasher.GameLibrary.Model
{
    public enum LibraryDestination
    {
        Local,
        Remote
    }
}
