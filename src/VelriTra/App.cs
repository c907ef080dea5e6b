/*
 * Starts the program with the switch Windows gives a screensaver: /s shows the screensaver, /c or
 * no switch the settings dialog, and /panorama the panorama window; /test makes the location list
 * come from the test host. It holds the settings and modes that the windows read through
 * App.Current. The screensaver is a Windows Forms window, so the WPF windows are only touched in
 * RunWindow.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using VelriTra.Pelravex.Data;
using VelriTra.Settings;

namespace VelriTra
{
    public class App
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public static App Current { get; private set; }

        /// <summary>
        /// The name the program was started under, without extension; each name keeps its own
        /// settings.
        /// </summary>
        public static string ExecutableName
        {
            get { return Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]); }
        }

        public MainSettings Settings { get; private set; }
        public bool DebugMode { get { return Settings.DebugMode; } }
        public bool TestMode { get; private set; }
        public string InstallPath { get { return Settings.InstallPath; } }

        public App(string[] args)
        {
            Current = this;
            TestMode = args.Any(a => a.Equals("/test", StringComparison.OrdinalIgnoreCase));
            PelravexSettings.Test = TestMode;
            if (MainSettings.Exists())
            {
                Settings = MainSettings.Load();
                // After a new install the installer's values are taken again, keeping the chosen
                // culture.
                if (Settings.Version != MainSettings.GetInstallVersion() || Settings.InstallTime != MainSettings.GetInstallTime())
                    Settings.FillInitData(true);
            }
            else
            {
                Settings = MainSettings.New();
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            new App(args).Run(args);
        }

        /// <summary>
        /// Windows adds a window handle to some switches, as in /c:1234; only the switch counts.
        /// The screensaver needs a saved selection, so without one /s opens the settings dialog.
        /// </summary>
        private void Run(string[] args)
        {
            var mode = args.Select(a => a.Split(':')[0].ToLowerInvariant()).FirstOrDefault(a => a != "/test") ?? "";
            if (mode == "/s" && Settings.IsInitialized)
                System.Windows.Forms.Application.Run(new Screensaver());
            else if (mode == "/panorama")
                RunWindow(true);
            else if (mode == "/s" || mode == "/c" || mode == "")
                RunWindow(false);
        }

        private void RunWindow(bool panorama)
        {
            var application = new System.Windows.Application();
            application.Run(panorama ? (System.Windows.Window)new MainWindow() : new GUI.SettingsWindow());
        }

        public void Kill(string reason)
        {
            _logger.Info("Ending: " + reason);
            Environment.Exit(0);
        }
    }
}
