/*
 * One webcam location as the cams list describes it, with the provider that fetches its panorama.
 */
using System;
using Newtonsoft.Json;
using VelriTra.InstanceObjects.Interfaces;

namespace VelriTra.LocationObjects
{
    public class PelravexInstance
    {
        public int ID { get; set; }
        public string CamId { get; set; }
        public string Country { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string CustomerName { get; set; }
        public Uri Logo { get; set; }
        /// <summary>
        /// Below 360 the panorama has two ends and bounces instead of wrapping around.
        /// </summary>
        public int ViewAngleDegree { get; set; }

        [JsonIgnore]
        public IImageSourceAndDetailsProvider ImageSourceAndDetailsProvider { get; set; }

        /// <summary>
        /// An instance can be shown only with an ID, a cam to fetch its images from and a name.
        /// </summary>
        public bool checkValidity()
        {
            return ID > 0 && !string.IsNullOrEmpty(CamId) && !string.IsNullOrEmpty(Name);
        }

        /// <summary>
        /// Orders instances by name.
        /// </summary>
        public int CompareTo(object obj)
        {
            return string.Compare(Name, (obj as PelravexInstance)?.Name, StringComparison.CurrentCulture);
        }
    }
}
