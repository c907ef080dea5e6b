/*
 * Values that do not change between installs.
 */
using System.Collections.Generic;

namespace VelriTra.Helpers
{
    public static class FixedApplicationVars
    {
        /// <summary>
        /// Resolution names of the best shots, lowest first.
        /// </summary>
        public static List<string> PanoramaSizes { get; } = new List<string>() { "small", "medium", "large", "full" };
    }
}
