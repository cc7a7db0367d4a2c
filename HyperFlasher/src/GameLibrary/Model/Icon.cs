/*
 * Library record for an icon image; FileName locates its binary file.
 */
namespace HyperFlasher.GameLibrary.Model
{
    class Icon : IdItem
    {
        public string CreatorId { get; set; }
        public string FileName { get; set; }
    }
}
