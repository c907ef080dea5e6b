/*
 * One view of a location list with its ids and named texts. The settings keep a cache of these,
 * so the texts are stored as a public list of ResourceItems and handed to the internal
 * ResourceList on demand.
 */
using System.Collections.Generic;
using Pelravex.Data.Resources;

namespace Pelravex.Data.Instances
{
    public class InstanceItem
    {
        public int Id { get; set; }
        public string CamId { get; set; }
        public int CustomerId { get; set; }
        public int DomainId { get; set; }
        public List<ResourceItem> ResourceItems { get; set; }

        public InstanceItem()
        {
            ResourceItems = new List<ResourceItem>();
        }

        internal ResourceList Resources
        {
            get { return new ResourceList() { Resources = ResourceItems }; }
            set { ResourceItems = value.Resources; }
        }

        /// <summary>
        /// A plain InstanceItem with the same values, the type that the settings cache serializes.
        /// </summary>
        public InstanceItem Copy()
        {
            return new InstanceItem()
            {
                Id = Id,
                CamId = CamId,
                CustomerId = CustomerId,
                DomainId = DomainId,
                ResourceItems = new List<ResourceItem>(ResourceItems)
            };
        }
    }

    /// <summary>
    /// The item as InstanceList.Load creates it from the downloaded list.
    /// </summary>
    public class DownloadedInstanceItem : InstanceItem
    {
    }
}
