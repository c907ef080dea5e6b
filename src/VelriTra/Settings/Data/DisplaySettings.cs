/*
 * Per-display timing setting, serializable with the rest of the settings, holding how long each
 * view stays on screen.
 */
using System;

namespace VelriTra.Settings.Data
{
    [Serializable]
    public class DisplaySettings
    {
        private int _instanceDurationS;
        public int InstanceDurationS
        {
            get
            {
                return _instanceDurationS;
            }
            set
            {
                // Rejects anything outside 20..600 seconds, so an out-of-range stored value throws
                // as soon as it is assigned.
                if (value > 600 || value < 20)
                    throw new Exception("Value has to be between 20 ans 600 seconds");

                _instanceDurationS = value;
            }
        }

        public DisplaySettings()
        {
            InstanceDurationS = 60;
        }
    }
}
