/*
 * Builds resource entries from dynamic data and looks one up by name, preferring an exact culture
 * match, then the same language, then a culture-neutral entry, then any entry with that name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Pelravex.Data.Resources
{
    internal class ResourceList
    {
        public List<ResourceItem> Resources { get; set; }

        public ResourceList()
        {
            this.Resources = new List<ResourceItem>();
        }

        /// <summary>
        /// Each element of data must expose name, type, text and culture members, and they are
        /// copied into ResourceItems in source order.
        /// </summary>
        public ResourceList(dynamic data)
            : this()
        {
            foreach (var res in data)
            {
                this.Resources.Add(new ResourceItem()
                {
                    Name = res.name,
                    TypeId = res.type,
                    Text = res.text,
                    CultureCode = res.culture
                });
            }
        }

        /// <summary>
        /// Returns the first entry with the name and the exact culture, or the first entry with the
        /// name when cultureCode is null, and records the fallbacks in the same pass. For example,
        /// with cultureCode "de-AT" and entries "de-DE", null and "fr-FR", the result is "de-DE";
        /// without "de-DE" it is the null-culture entry.
        /// </summary>
        public ResourceItem FindOne(string resourceName, string cultureCode = null)
        {
            ResourceItem itemMatchingAll = null;
            ResourceItem itemMatchingName = null;
            ResourceItem itemMatchingNameOnly = null;
            string shortCultureCode = null;
            // cultureCode must have at least two characters, or Substring throws
            // ArgumentOutOfRangeException.
            if (cultureCode != null) shortCultureCode = cultureCode.Substring(0, 2);

            foreach (var i in Resources)
            {
                if (i.Name == resourceName && (cultureCode == null || cultureCode == i.CultureCode))
                {
                    return i;
                }
                if (itemMatchingAll == null && shortCultureCode != null)
                {
                    if (i.Name == resourceName && i.CultureCode != null && i.CultureCode.Length >= 2 && shortCultureCode == i.CultureCode.Substring(0, 2)) itemMatchingAll = i;
                }
                if (itemMatchingName == null)
                {
                    if (i.Name == resourceName && (cultureCode == null || i.CultureCode == null)) itemMatchingName = i;
                }
                if (itemMatchingNameOnly == null)
                {
                    if (i.Name == resourceName) itemMatchingNameOnly = i;
                }
            }
            // The fallbacks are tried in order of closeness, and the result is null when no entry
            // has the name.
            if (itemMatchingAll != null) return itemMatchingAll;
            else if (itemMatchingName != null) return itemMatchingName;
            else return itemMatchingNameOnly;
        }
    }
}
