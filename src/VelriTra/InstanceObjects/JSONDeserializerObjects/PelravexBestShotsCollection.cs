/*
 * The best shots JSON of one cam: its images, newest first, each with its shot date and time and
 * the tile sets of every resolution.
 */
using System;
using System.Collections.Generic;

namespace VelriTra.InstanceObjects.JSONDeserializerObjects
{
    public class PelravexBestShotsCollection
    {
        public List<PelravexBestShot> images { get; set; }
    }

    public class PelravexBestShot
    {
        public DateTime date { get; set; }
        public DateTime time { get; set; }
        public List<PelravexImageInfoSizes> sizes { get; set; }
    }

    public class PelravexImageInfoSizes
    {
        public string resolution { get; set; }
        public string tileWidth { get; set; }
        public string tileHeight { get; set; }
        public int cols { get; set; }
        public int rows { get; set; }
        /// <summary>
        /// The tiles row by row, each row from left to right.
        /// </summary>
        public List<string> urls { get; set; }
    }
}
