/*
 * Wraps a webcam instance as a config entry. The constructor copies the identifying and
 * descriptive fields from a base instance and starts the entry inactive and not new.
 * updateWithWebInformation later overwrites those fields from a directory record with the same ID.
 * The Active flag raises PropertyChanged so bound UI can follow the user's choice. The update's
 * return value tells the caller whether a field the screensaver relies on changed.
 */
using System;
using System.Linq;
using VelriTra.Helpers.Configuration;
using VelriTra.LocationObjects;

namespace VelriTra.Helpers.Configuration
{
    /// <summary>
    /// describes an entry in the config file, 
    /// its a little bit different, because besides the data structure itsef, we also need to remember wether this is already known from a webservice,
    /// so we can decouple the information from the web service completely and just update it with the information from the web service and show that to the user
    /// also for when there is no connection to the internet we can display the old data.
    /// 
    /// to make things easier, this class derives directly from PelravexInstance
    /// </summary>
    public class PelravexInstanceConfigEntry : PelravexInstance, System.ComponentModel.INotifyPropertyChanged, IComparable
    {
        #region constructor
        /// <summary>
        /// With a null argument nothing is copied and every field keeps its default, so Active and
        /// isNew end up false either way.
        /// </summary>
        public PelravexInstanceConfigEntry(PelravexInstance baseInstance = null) {
            if (baseInstance != null) {
                ID =            baseInstance.ID;
                CamId =         baseInstance.CamId;
                Country =       baseInstance.Country;
                Name =          baseInstance.Name;
                Location =      baseInstance.Location;
                CustomerName =  baseInstance.CustomerName;

                // Setting Active here calls OnPropertyChanged, but no handler can be attached yet
                // inside the constructor, so the null-conditional invoke raises nothing.
                Active = false;
                isNew = false;

            }
        }
        #endregion constructor


        #region public methods

        /// <summary>
        /// updates the current instance with some info that we found on the web service
        /// </summary>
        /// <param name="webinstance"></param>
        /// <returns>true if we updated this instance with new info</returns>
        public bool updateWithWebInformation(PelravexInstance webinstance) {
            // ret only turns true for Name, Country or Location; a record with a different ID
            // leaves this entry untouched and returns false.
            bool ret = false;
            if (ID == webinstance.ID) {
                if (Name != webinstance.Name) { 
                    Name = webinstance.Name;
                    ret = true;
                }
                // Example: a record with the same Name, Country and Location but a new
                // CustomerName updates that field and still returns false.
                if (CustomerName != webinstance.CustomerName) {
                    CustomerName = webinstance.CustomerName;
                    //we dont need to return true, cause its not essential for the screensaver.
                }
                if (Country != webinstance.Country) { 
                    Country = webinstance.Country;
                    ret = true;
                }
                if (Location != webinstance.Location)
                {
                    Location = webinstance.Location;
                    ret = true;
                }
            }
            return ret;

        }

        #endregion public methods




        #region public properties
        /// <summary>
        /// if true, we pass this instance to our VelriTra Window controller
        /// if false --> we ignore it completely and dont register it with any window controller
        /// </summary>
        bool _active;
        public bool Active {
            get { return _active; }
            // The event fires on every set, even when the new value equals the old one.
            set {
                _active = value;
                OnPropertyChanged("Active"); 
            }
        }

        /// <summary>
        /// sets wether the Webcam instance is freshly loaded from a web service and missing in our local config
        /// </summary>
        public bool isNew { get; set; }


        #region implementation of INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Only the Active setter calls this; isNew and the copied fields change without any
        /// notification.
        /// </summary>
        protected void OnPropertyChanged(string name) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion
        #endregion public properties
    }
}
