/*
 * Base record whose Id GameLibraryClient uses to find and replace entries.
 */
namespace HyperFlasher.GameLibrary.Model
{
    public class IdItem
    {
        public string Id { get; set; }
    }
}
