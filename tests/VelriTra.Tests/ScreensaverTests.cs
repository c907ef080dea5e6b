/*
 * Drives the Screensaver form against three views saved through the test registry. The tests read
 * its private timer and player fields and call its private handlers by reflection. Each test
 * constructs App with command-line arguments before creating the form, and the assertions depend
 * on that order and on the saved settings. ActivityChecker is fed synthetic window messages to see
 * when its Activity event fires.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using PmaxFlash;
using VelriTra.Settings;
using VelriTra.Settings.Data;
using Xunit;

namespace VelriTra.Tests
{
    public class ScreensaverTests
    {
        /// <summary>
        /// Saves two views in domain 1 and one in domain 2 with a 30 s duration.
        /// TestRegistry.Install first removes any saved user settings, so each test starts from
        /// only these views.
        /// </summary>
        private static MainSettings SaveThreeViews(bool debugMode)
        {
            TestRegistry.Install();
            var settings = MainSettings.New();
            settings.DisplayedInstances.Add(new InstanceSettings() { Id = 101, Name = "Harbour", DomainId = 1 });
            settings.DisplayedInstances.Add(new InstanceSettings() { Id = 102, Name = "Summit", DomainId = 1 });
            settings.DisplayedInstances.Add(new InstanceSettings() { Id = 103, Name = "Lakeside", DomainId = 2 });
            settings.Display.InstanceDurationS = 30;
            settings.IsInitialized = true;
            settings.DebugMode = debugMode;
            settings.Save();
            return settings;
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a renamed field makes this throw instead
        /// of returning null.
        /// </summary>
        private static object Field(Screensaver screensaver, string name)
        {
            return typeof(Screensaver).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screensaver);
        }

        [Fact]
        public void StartsAtAChosenViewAndRotatesThroughTheOthersInListOrder()
        {
            var views = SaveThreeViews(false).DisplayedInstances;
            new App(new[] { "/s" });
            using (var screensaver = new Screensaver())
            {
                var player = (PmaxFlashControl)Field(screensaver, "flashControl");
                // The saved 30 s duration becomes a 30000 ms timer interval.
                Assert.Equal(30000, ((Timer)Field(screensaver, "_instanceTimer")).Interval);
                Assert.Equal("screensaver", player.FlashVars["inimode"]);
                Assert.Equal("false", player.FlashVars["test"]);
                Assert.Equal("/opt/velritra", player.AppPath);
                // The starting view is not fixed, so the test finds it through the player's iid
                // value, requires it to be in the list, and checks that its domain and name match.
                var first = views.FindIndex(v => v.Id.ToString() == player.FlashVars["iid"]);
                Assert.True(first >= 0);
                Assert.Equal(views[first].DomainId.ToString(), player.FlashVars["did"]);
                Assert.Contains(views[first].Name, player.Text);

                var tick = typeof(Screensaver).GetMethod("InstanceTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance);
                // Reading Handle creates the native window before Load is invoked directly.
                Assert.NotEqual(IntPtr.Zero, screensaver.Handle);
                // tests/run.sh gives the display two monitors, so the form must cover both, no more.
                typeof(Screensaver).GetMethod("Screensaver_Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(screensaver, new object[] { null, EventArgs.Empty });
                Assert.Equal(SystemInformation.VirtualScreen, screensaver.Bounds);
                // Each tick advances one view in list order. If the first view is index 2, the
                // ticks show indices 0, 1 and then 2 again, ending back at the start.
                for (int i = 1; i <= 3; i++)
                {
                    tick.Invoke(screensaver, new object[] { null, EventArgs.Empty });
                    var expected = views[(first + i) % 3];
                    Assert.Equal(string.Format("View {0} (domain {1}): {2}", expected.Id, expected.DomainId, expected.Name), player.Text);
                }
            }
        }

        [Fact]
        public void DebugAndTestModesChangeTheRotationAndThePlayersTestFlag()
        {
            SaveThreeViews(true);
            new App(new[] { "/s", "/test" });
            using (var screensaver = new Screensaver())
            {
                // With debug mode saved, the interval is 10000 ms instead of the saved 30 s, and
                // the /test argument sets the player's test value to "true".
                Assert.Equal(10000, ((Timer)Field(screensaver, "_instanceTimer")).Interval);
                Assert.Equal("true", ((PmaxFlashControl)Field(screensaver, "flashControl")).FlashVars["test"]);
            }
            // The static test flag is reset so the tests that follow see it false.
            Pelravex.Data.PelravexSettings.Test = false;
        }
    }

    public class ActivityCheckerTests
    {
        /// <summary>
        /// The handler is attached only for this one message and then detached, so every call
        /// starts clean. PreFilterMessage must return false, which means the checker never swallows
        /// a message.
        /// </summary>
        private static bool Raises(ActivityChecker checker, int msg, int lParam = 0)
        {
            var raised = false;
            EventHandler handler = (s, e) => raised = true;
            checker.Activity += handler;
            var message = Message.Create(IntPtr.Zero, msg, IntPtr.Zero, new IntPtr(lParam));
            Assert.False(checker.PreFilterMessage(ref message));
            checker.Activity -= handler;
            return raised;
        }

        [Fact]
        public void KeysAndClicksCountAtOnce()
        {
            var checker = new ActivityChecker();
            // The first two messages raise Activity at once, while 0x000F does not.
            Assert.True(Raises(checker, 0x0100));
            Assert.True(Raises(checker, 0x0201));
            Assert.False(Raises(checker, 0x000F));
        }

        [Fact]
        public void TheFirstMousePositionIsOnlyRememberedAndAMoveAwayCounts()
        {
            var checker = new ActivityChecker();
            // The first mouse message only records a position, and the same position again is not
            // activity. The third message differs in the low word of lParam and raises the event.
            Assert.False(Raises(checker, 0x0200, 0x00640064));
            Assert.False(Raises(checker, 0x0200, 0x00640064));
            Assert.True(Raises(checker, 0x0200, 0x00650064));
        }
    }
}
