/*
 * Tells whether the installer has registered a newer version than the one running, and leaves a
 * message for the user when it has.
 */
using System;
using System.Reflection;
using NLog;
using VelriTra.Helpers.Messages;
using VelriTra.Settings;

namespace VelriTra.Helpers.Updates
{
    public class VersionChecker
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public bool isUpdateAvailable()
        {
            try
            {
                var installedVersion = new Version(MainSettings.GetInstallVersion());
                if (installedVersion > Assembly.GetEntryAssembly().GetName().Version)
                {
                    MessageCenter.Messages.Add("Version " + installedVersion + " is installed, restart the screensaver to use it.");
                    return true;
                }
            }
            catch (Exception e)
            {
                _logger.Log(LogLevel.Warn, "Could not check the installed version: " + e.Message);
            }
            return false;
        }
    }
}
