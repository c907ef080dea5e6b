/*
 * One chosen view, serializable with the rest of the settings: the ids the player needs and the
 * name shown for it.
 */
using System;

namespace VelriTra.Settings.Data
{
    [Serializable]
    public class InstanceSettings
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int DomainId { get; set; }
    }
}
