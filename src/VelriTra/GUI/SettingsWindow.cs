/*
 * Fills a checklist of locations from the cached list in settings, then loads the online list on a
 * thread-pool thread and passes the results back to the UI thread through the Dispatcher.
 * SetInstances merges each list into one ObservableCollection by Id, so the bound ListBox keeps
 * its items, and ticks exactly those found in DisplayedInstances. The select-all box and the item
 * boxes update each other, and _settingChecks stops the item handler while select-all is setting
 * every item. OK validates the form, writes the ticked items back to DisplayedInstances and saves
 * the settings.
 */
using Pelravex.Data.Instances;
using VelriTra.GUI.Models;
using VelriTra.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace VelriTra.GUI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    internal partial class SettingsWindow : Window
    {
        /// <summary>
        /// The list bound to instancesListBox; it stays null until SetInstances first runs, and
        /// after that it is updated in place rather than replaced.
        /// </summary>
        private ObservableCollection<InstanceModel> _instances = null;
        /// <summary>
        /// Set on the UI thread when the wait dialog is shown and cleared when it is closed, so
        /// null means no dialog is open.
        /// </summary>
        private WaitWindow _waitWindow = null;
        private bool _waitWindowClosed = false;
        private MainSettings _settings = null;
        /// <summary>
        /// True while selectAllCheckBox_Checked sets every item, so the per-item handler does not
        /// recompute the select-all state for each change.
        /// </summary>
        private bool _settingChecks = false;

        public MainSettings Settings { get; private set; }
        public string OverrideInstanceListName { get; set; }

        public SettingsWindow()
        {
            _settings = App.Current.Settings;
            Settings = _settings;

            InitializeComponent();
            instancesListBox.Items.Clear();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Appends the app name to the title set in XAML, so "Settings" becomes "Settings - "
            // followed by the name.
            Title = string.Format("{0} - {1}", Title, _settings.Customization.AppName);
            appNameRun.Text = _settings.Customization.AppName;
            ownerRun.Text = _settings.Customization.Owner;
            wwwHyperlink.Inlines.Clear();
            wwwHyperlink.Inlines.Add(new System.Windows.Documents.Run() { Text = _settings.Customization.WwwLabel });
            copyrightRun.Text = _settings.Customization.Copyright;
            // Shows the version of the entry assembly, which is the program that was started.
            var mainVersion = Assembly.GetEntryAssembly().GetName().Version;
            versionRun.Text = mainVersion.ToString();

            Initialize();
        }

        private void Initialize()
        {
            // Shows the cached list at once, so the dialog is usable before the download finishes.
            var instances = new List<InstanceModel>();
            foreach(InstanceItem i in _settings.Source.InstancesCache)
            {
                instances.Add(new InstanceModel(i));
            }
            SetInstances(instances);

            // The download runs off the UI thread, and LoadInstances passes everything that
            // touches controls or _instances back through the Dispatcher.
            ThreadPool.QueueUserWorkItem(new WaitCallback((o) =>
                {
                    LoadInstances();
                }));
        }

        private void LoadInstances()
        {
            try
            {
                // The wait dialog appears only when there is no cached list to show in the
                // meantime.
                if(_instances == null || _instances.Count == 0)
                {
                    ShowWaitWindow();
                }
                // A non-empty OverrideInstanceListName takes precedence over the list name stored
                // in settings.
                var instancesSource = InstanceList.Load(String.IsNullOrEmpty(OverrideInstanceListName) ? _settings.Source.InstanceListName : OverrideInstanceListName);

                this.Dispatcher.Invoke(new Action(() =>
                    {
                        var instances = new List<InstanceModel>();
                        foreach (var i in instancesSource.Instances)
                        {
                            instances.Add(new InstanceModel(i));
                        }
                        // An empty online list shows a message and closes the window without
                        // touching the cache.
                        if (instances == null || instances.Count == 0)
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show("There are currently no locations to watch, please check back in a few days!", "No locations found", MessageBoxButton.OK, MessageBoxImage.Information);
                                Close();
                            }));
                        }
                        else
                        {
                            // Only a non-empty list updates the view and replaces the cache, which
                            // is filled with a copy of each item made by Copy.
                            SetInstances(instances);
                            _settings.Source.InstancesCache = new List<InstanceItem>(instancesSource.Instances.Select(o => o.Copy()));
                            // Keeps the names in the saved selection in step with the names from
                            // the online list, matched by Id.
                            foreach (var instance in _instances)
                            {
                                var currentSetting = _settings.DisplayedInstances.FirstOrDefault(o => o.Id == instance.Id);
                                if (currentSetting != null) currentSetting.Name = instance.Name;
                            }
                        }
                    }));
            }
            catch(Exception ex)
            {
                CloseWaitWindow();
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (App.Current.DebugMode) MessageBox.Show($"{ex.Message}\r\n{ex.StackTrace}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    else MessageBox.Show("Could not load the list of available locations, please try again later!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                }));
            }
            finally
            {
                CloseWaitWindow();
            }
        }

        /// <summary>
        /// Merges by Id: new Ids are appended, existing items get the new Name and DomainId, and
        /// items missing from the new list are removed. For example, with [A,B] shown and [B,C]
        /// given, the first loop makes [A,B,C] and the second removes A, leaving [B,C].
        /// </summary>
        private void SetInstances(List<InstanceModel> instances)
        {
            if (_instances == null) _instances = new ObservableCollection<InstanceModel>();
            InstanceModel instanceToModify;
            foreach(var item in instances)
            {
                instanceToModify = _instances.FirstOrDefault(o => o.Id == item.Id);
                if(instanceToModify == null)
                {
                    _instances.Add(item);
                }
                else
                {
                    instanceToModify.Name = item.Name;
                    instanceToModify.DomainId = item.DomainId;
                }
            }
            for (int i = 0; i < _instances.Count; i++)
            {
                var instance = instances.FirstOrDefault(o => o.Id == _instances[i].Id);
                if (instance == null)
                {
                    _instances.Remove(_instances[i]);
                    // Stepping i back after a removal makes the loop check the element that
                    // shifted into slot i.
                    i--;
                }
                else
                {
                    var currentSetting = _settings.DisplayedInstances.FirstOrDefault(o => o.Id == instance.Id);
                    // Each remaining item's tick is reset to whether its Id is in the saved
                    // DisplayedInstances.
                    _instances[i].IsChecked = currentSetting != null;
                }
            }

            // Later calls assign the same collection again, so the binding keeps pointing at the
            // updated items.
            instancesListBox.ItemsSource = _instances;
        }

        /// <summary>
        /// The dialog is shown from a pool thread so the caller does not wait. The
        /// Dispatcher.Invoke call blocks that pool thread until ShowDialog returns, while the
        /// dialog's own message loop keeps the UI thread processing.
        /// </summary>
        private void ShowWaitWindow()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((o) =>
                {
                    if (_waitWindow == null)
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (_waitWindowClosed) return;
                            _waitWindow = new WaitWindow()
                            {
                                Message = "Loading available locations..."
                            };
                            _waitWindow.ShowDialog();
                        }));
                }));
        }
        /// <summary>
        /// The close also runs on the UI thread, and it ends the ShowDialog call started in
        /// ShowWaitWindow; when it comes first, the wait dialog is not shown at all.
        /// </summary>
        private void CloseWaitWindow()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                _waitWindowClosed = true;
                _waitWindow?.Close();
                _waitWindow = null;
            }));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            OK();
        }

        /// <summary>
        /// Replaces the whole saved selection with one InstanceSettings for each ticked item,
        /// copying its Id, Name and DomainId.
        /// </summary>
        private void UpdateSettings()
        {
            _settings.DisplayedInstances.Clear();
            foreach (var instance in _instances)
            {
                if (instance.IsChecked)
                {
                    _settings.DisplayedInstances.Add(new Settings.Data.InstanceSettings() { Id = instance.Id, Name = instance.Name, DomainId = instance.DomainId });
                }
            }
        }

        /// <summary>
        /// Each failed check throws an exception whose message is shown, and the method then
        /// returns with the window still open; a failed save also returns without closing the
        /// window.
        /// </summary>
        private void OK()
        {
            try
            {
                bool hasChecked = false;
                foreach (var instance in _instances)
                {
                    if (instance.IsChecked) hasChecked = true;
                }
                if (!hasChecked) throw new Exception("Please check at least one location!");
                // Validation.GetHasError reports binding validation errors on the duration box.
                if (Validation.GetHasError(instanceDurationTextBox)) throw new Exception("Please correct the errors marked red!");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                UpdateSettings();
                // IsInitialized is set before Save, so it is stored together with the selection.
                _settings.IsInitialized = true;
                _settings.Save();
            }
            catch
            {
                MessageBox.Show("Settings could not be saved.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void wwwHyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any error from starting the configured web address is ignored.
                System.Diagnostics.Process.Start(_settings.Customization.Www);
            }
            catch { }
        }

        /// <summary>
        /// Ticks or unticks every item to match the select-all box, and any item handler that fires
        /// meanwhile returns early because of _settingChecks.
        /// </summary>
        private void selectAllCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            _settingChecks = true;
            try
            {
                if (!selectAllCheckBox.IsChecked.HasValue) return;
                var isChecked = selectAllCheckBox.IsChecked.Value;
                foreach (var i in _instances)
                {
                    i.IsChecked = isChecked;
                }
            }
            catch { }
            finally
            {
                _settingChecks = false;
            }
        }

        /// <summary>
        /// Sets the select-all box from the item counts: no ticks unchecks it, all ticked checks
        /// it, and anything else makes it indeterminate, so 2 of 5 ticked gives null. Setting it to
        /// true or false fires selectAllCheckBox_Checked, which only reassigns the value every item
        /// already has.
        /// </summary>
        private void instanceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (_settingChecks) return;
            int total = 0, checkedCount = 0;
            foreach (var i in _instances)
            {
                total++; if (i.IsChecked) checkedCount++;
            }
            if (checkedCount == 0) selectAllCheckBox.IsChecked = false;
            else if (checkedCount == total) selectAllCheckBox.IsChecked = true;
            else selectAllCheckBox.IsChecked = null;
        }
    }
}
