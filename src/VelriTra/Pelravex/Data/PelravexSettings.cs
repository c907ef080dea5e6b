/*
 * Static switch; when set, InstanceList.Load downloads from the test host.
 */
using Pelravex.Data.Resources;
using Newtonsoft.Json;
using Pelravex.Data.Instances;

namespace VelriTra.Pelravex.Data
{
    public class PelravexSettings
    {
        public static bool Test { get; set; }
    }
}
