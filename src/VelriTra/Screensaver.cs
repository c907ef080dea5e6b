/*
 * Full-screen form that hosts the panorama player control and cycles it through the configured
 * views. The constructor picks a random starting view from the shared settings and passes its ids
 * to the player as startup variables. It then starts the player, installs an application-wide
 * message filter and starts a timer whose ticks step through the list in order. Load stretches the
 * form across the screens. User activity reported by the filter, or loss of focus, ends the
 * application unless debug mode is on.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using PmaxFlash;
using VelriTra.Settings;
using VelriTra.Settings.Data;
namespace VelriTra
{
    public class Screensaver : Form
    {
        ActivityChecker _messageFilter;
        private MainSettings _settings;
        private InstanceSettings _currentInstance;
        private int _instanceIndex;
        private Random _random; 
        private PmaxFlashControl flashControl;
        private System.ComponentModel.IContainer components = null;
        

        public Screensaver()
        {
            InitializeComponent();
            
            _settings = App.Current.Settings;
            _random = new Random();
            // Random.Next(n) returns 0..n-1, so with 4 views the first one shown is any of indexes
            // 0 to 3, and the timer continues from there in list order.
            _instanceIndex = _random.Next(_settings.DisplayedInstances.Count);
            _currentInstance = _settings.DisplayedInstances[_instanceIndex];
            // The startup variables are filled in before Start is called below; later switches go
            // through ChangeInstance instead of FlashVars.
            flashControl.FlashVars.Add("iid", _currentInstance.Id.ToString());
            flashControl.FlashVars.Add("did", _currentInstance.DomainId.ToString());
            flashControl.FlashVars.Add("previewName", _currentInstance.Name);
            flashControl.FlashVars.Add("inimode", "screensaver");
            flashControl.FlashVars.Add("layout", "generic/defaultScreensaver3");
            flashControl.FlashVars.Add("local", "false");
            flashControl.FlashVars.Add("test", App.Current.TestMode ? "true" : "false");
            flashControl.FlashVars.Add("debug", "false");
            flashControl.AppPath = App.Current.InstallPath;
            // Player trace output is only wired up when a debugger is attached.
            if (Debugger.IsAttached)
            {
                flashControl.Trace += new EventHandler<TraceEventArgs>(FlashControl_Trace);
            }
            OnStartInstance(_currentInstance.DomainId, _currentInstance.Id, _currentInstance.Name);

            flashControl.Start();
            _messageFilter = new ActivityChecker();
            _messageFilter.Activity += MessageFilter_Activity;
            Application.AddMessageFilter(_messageFilter);
            _instanceTimer = new Timer();
            _instanceTimer.Tick += new EventHandler(InstanceTimer_Tick);
            // Interval is in milliseconds: the default 60 seconds gives 60000, and the allowed
            // 20..600 seconds give 20000..600000; debug mode rotates every 10 seconds.
            if (App.Current.DebugMode)
                _instanceTimer.Interval = 10000;
            else
                _instanceTimer.Interval = _settings.Display.InstanceDurationS * 1000;
            _instanceTimer.Enabled = true;
            Cursor.Hide();
        }

        private void OnStartInstance(int domainId, int instanceId, string instanceName)
        {
            if(Debugger.IsAttached)
                Debug.WriteLine(string.Format("DID {0} IID {1} - {2}", domainId, instanceId, instanceName));
        }

        Timer _instanceTimer;
        

        void InstanceTimer_Tick(object sender, EventArgs e)
        {
            _instanceIndex ++; 
            // Wraps to the start: with 3 views the index goes 0, 1, 2, 0.
            if (_instanceIndex >= _settings.DisplayedInstances.Count)
                _instanceIndex = 0;
            
            _currentInstance = _settings.DisplayedInstances[_instanceIndex];
            this.Invoke(new Action(() =>
                {
                    // Any failure while switching is swallowed, so a failed switch doesn't stop
                    // the rotation and the next tick moves on to the following view.
                    try
                    {
                        OnStartInstance(_currentInstance.DomainId, _currentInstance.Id, _currentInstance.Name);
                        flashControl.ChangeInstance(_currentInstance.Id, _currentInstance.DomainId, _currentInstance.Name, 5);
                    }
                    catch { }
                }));


        }
 
        void FlashControl_Trace(object sender, TraceEventArgs e)
        {
            if (Debugger.IsAttached)
                Debug.WriteLine(e.TraceMessage);            
        }

        void MessageFilter_Activity(object sender, EventArgs e)
        {
            OnActivity();
        }

        private void Screensaver_Load(object sender, EventArgs e)
        {
            // Builds one rectangle over all screens, starting from 0, 0. Two 1920x1080 screens
            // side by side give 0, 0, 3840x1080; one above the other, 0, 0, 1920x2160.
            Rectangle totalRectangle = new Rectangle();
            foreach (Screen screen in Screen.AllScreens)
            {
                totalRectangle = Rectangle.Union(totalRectangle, screen.Bounds);
            }
            this.Bounds = totalRectangle;
            this.TopMost = !App.Current.DebugMode;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        private void OnActivity()
        {
            // In debug mode activity is ignored and the form stays open.
            if (!App.Current.DebugMode)
                App.Current.Kill("Activity detected");
        }

        /// <summary>
        /// Losing focus counts as activity, so switching to another window also ends the
        /// screensaver.
        /// </summary>
        private void Screensaver_Deactivate(object sender, EventArgs e)
        {
             OnActivity();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Screensaver));
            this.flashControl = new PmaxFlashControl();
            this.SuspendLayout();
            // 
            // flashControl
            // 
            this.flashControl.AppPath = "C:\\Users\\Developer\\AppData\\Local\\Microsoft\\VisualStudio\\10.0\\ProjectAssemblies\\zi2ihb3z01";
            this.flashControl.Dock = DockStyle.Fill;
            this.flashControl.FlashVars = ((Dictionary<string, string>)(resources.GetObject("flashControl.FlashVars")));
            this.flashControl.Location = new Point(0, 0);
            this.flashControl.Name = "flashControl";
            this.flashControl.Size = new Size(284, 262);
            this.flashControl.TabIndex = 0;
            // 
            // Screensaver
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(64, 64, 64);
            this.ClientSize = new Size(284, 262);
            this.Controls.Add(this.flashControl);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Screensaver";
            this.Text = "Screensaver";
            this.Deactivate += new EventHandler(this.Screensaver_Deactivate);
            this.Load += new EventHandler(this.Screensaver_Load);
            this.ResumeLayout(false);
        }
    }
}
