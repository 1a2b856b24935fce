/*
 * One choice of a pick list, pairing an ID with its text. ToString returns the text, so anything
 * that shows items through ToString shows the description.
 */
namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// One choice of a pick list.
    /// </summary>
    public class PicklistItem
    {
        public PicklistItem(int itemID, string description)
        {
            ItemID = itemID;
            Description = description;
        }

        public int ItemID { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
