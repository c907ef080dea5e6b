/*
 * Stores the location list name and a cached copy of its items; the constructor starts the cache
 * empty, not null.
 */
using Pelravex.Data.Instances;
using System;
using System.Collections.Generic;

namespace VelriTra.Settings.Data
{
    [Serializable]
    public class SourceSettings
    {
        public string InstanceListName { get; set; }
        public List<InstanceItem> InstancesCache { get; set; }

        public SourceSettings()
        {
            InstancesCache = new List<InstanceItem>();
        }
    }
}
