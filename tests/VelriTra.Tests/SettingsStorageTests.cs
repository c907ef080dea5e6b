/*
 * Checks the MainSettings life cycle: New fills values from the installer's machine registry key,
 * Save writes the selection, Load reads it back, and App reconciles saved settings with a newer
 * install. Each test starts with TestRegistry.Install, which clears the saved user settings unless
 * asked to keep them.
 */
using System;
using System.Linq;
using VelriTra.Settings;
using VelriTra.Settings.Data;
using Xunit;

namespace VelriTra.Tests
{
    public class SettingsStorageTests
    {
        [Fact]
        public void NewTakesTheInstallerValuesAndSaveThenLoadReturnsTheSelection()
        {
            TestRegistry.Install(cultureCode: "de-DE");
            // Install has just removed the user settings, so nothing exists before the first Save.
            Assert.False(MainSettings.Exists());

            var settings = MainSettings.New();
            Assert.Equal("/opt/velritra", settings.InstallPath);
            Assert.Equal("1.0.0.0", settings.Version);
            Assert.Equal("default", settings.Source.InstanceListName);
            Assert.Equal("de-DE", settings.Locale.CultureCode);
            Assert.Equal("webcams", settings.Customization.WwwLabel);
            Assert.Equal("1.0.0.0", MainSettings.GetInstallVersion());
            Assert.Equal("2026-12-01 10:00:00", MainSettings.GetInstallTime());

            settings.DisplayedInstances.Add(new InstanceSettings() { Id = 101, Name = "Harbour", DomainId = 1 });
            settings.DisplayedInstances.Add(new InstanceSettings() { Id = 103, Name = "Lakeside", DomainId = 2 });
            settings.Display.InstanceDurationS = 45;
            settings.IsInitialized = true;
            settings.Save();

            Assert.True(MainSettings.Exists());
            var loaded = MainSettings.Load();
            Assert.True(loaded.IsInitialized);
            Assert.Equal(45, loaded.Display.InstanceDurationS);
            // The views come back in the order they were added, each with its id, name and domain.
            Assert.Equal(new[] { "101 Harbour 1", "103 Lakeside 2" }, loaded.DisplayedInstances.Select(o => o.Id + " " + o.Name + " " + o.DomainId));
            Assert.Equal("de-DE", loaded.Locale.CultureCode);
        }

        [Fact]
        public void LoadWithNoViewsIsNotInitialized()
        {
            TestRegistry.Install();
            var settings = MainSettings.New();
            settings.IsInitialized = true;
            settings.Save();

            // A saved IsInitialized of true is not enough: Load reports false when no views were
            // saved.
            Assert.False(MainSettings.Load().IsInitialized);
        }

        [Fact]
        public void DurationOutside20To600IsRefusedAlsoOnLoad()
        {
            // The accepted range is 20 to 600 inclusive. A refused value leaves the previous 600
            // in place.
            var display = new DisplaySettings();
            display.InstanceDurationS = 20;
            display.InstanceDurationS = 600;
            Assert.ThrowsAny<Exception>(() => display.InstanceDurationS = 19);
            Assert.ThrowsAny<Exception>(() => display.InstanceDurationS = 601);
            Assert.Equal(600, display.InstanceDurationS);

            TestRegistry.Install();
            // Raw XML with 700 is planted directly, and Load throws on it, so the range check also
            // runs while reading settings.
            TestRegistry.SaveSettingsXml("<MainSettings><Display><InstanceDurationS>700</InstanceDurationS></Display></MainSettings>");
            Assert.ThrowsAny<Exception>(() => MainSettings.Load());
        }

        [Fact]
        public void AStartAfterANewInstallRefreshesTheInstallerValuesButKeepsTheCulture()
        {
            TestRegistry.Install(appName: "Old name", version: "0.9.0.0");
            var settings = MainSettings.New();
            settings.Locale.CultureCode = "fr-FR";
            settings.DisplayedInstances.Add(new InstanceSettings() { Id = 101, Name = "Harbour", DomainId = 1 });
            settings.IsInitialized = true;
            settings.Save();
            TestRegistry.Install(appName: "New name", cultureCode: "de-DE", keepSettings: true);

            // Creating App with no arguments takes the new version and app name but keeps the
            // saved fr-FR culture. Only FillInitData brings in the installer's culture.
            var app = new App(new string[0]);
            Assert.Equal("1.0.0.0", app.Settings.Version);
            Assert.Equal("New name", app.Settings.Customization.AppName);
            Assert.Equal("fr-FR", app.Settings.Locale.CultureCode);
            Assert.True(app.Settings.IsInitialized);

            app.Settings.FillInitData();
            Assert.Equal("de-DE", app.Settings.Locale.CultureCode);
        }
    }
}
