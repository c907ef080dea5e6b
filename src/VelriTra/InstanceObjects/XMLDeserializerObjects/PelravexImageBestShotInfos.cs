/*
 * XML serialization shapes for best-shot and recent-image responses. PelravexImageBestShotInfos
 * maps a BestShots root with repeated BestShot elements. Each holds a time string and a
 * DefaultResolution with height and tile-count attributes and repeated Link elements.
 * PelravexImageRecentInformation maps a Root element holding one Image with Date and Time.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VelriTra.InstanceObjects.XMLDeserializerObjects
{
    [XmlRoot("BestShots")]
    public class PelravexImageBestShotInfos
    {
        [XmlElement("BestShot")]
        public List<BestShot> BestShots { get; set; }

        public class BestShot
        {
            /// <summary>
            /// Kept as text; getShotDateTime parses it with the format yyyy-MM-dd HH:mm:ss.
            /// </summary>
            [XmlElement("Imagetime")]
            public string Imagetime { get; set; }

            [XmlElement("DefaultResolution")]
            public DefaultResolution DefaultResolution { get; set; }
        }

        public class DefaultResolution
        {
            [XmlAttribute("height")]
            public int Height { get; set; }

            [XmlAttribute("numberTiles")]
            public int NumberTiles { get; set; }

            [XmlElement("Link")]
            public List<string> Links { get; set; }
        }

        public class LinkEntry
        {
            public string Link { get; set; }
        }
    }
    [XmlRoot("Root")]
    public class PelravexImageRecentInformation
    {
        [XmlElement("Image")]
        public Image Image { get; set; }
    }
    public class Image
    {
        [XmlElement("Date")]
        public System.DateTime Date { get; set; }
        [XmlElement("Time")]
        public System.DateTime Time { get; set; }
    }
}
