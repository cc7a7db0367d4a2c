/*
 * Library record for a label image; FileName locates its binary file.
 */
namespace HyperFlasher.GameLibrary.Model
{
    class Label : IdItem
    {
        public string CreatorId { get; set; }
        public string FileName { get; set; }
    }
}
