/*
 * One named text of a list entry in one culture; a null culture marks the culture-neutral text.
 */
namespace Pelravex.Data.Resources
{
    public class ResourceItem
    {
        public string Name { get; set; }
        public int TypeId { get; set; }
        public string Text { get; set; }
        public string CultureCode { get; set; }
    }
}
