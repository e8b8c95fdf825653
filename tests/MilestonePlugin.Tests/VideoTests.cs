/*
 * Drives live and archive player controls against a Site. It builds the camera tree and makes each
 * control on a thread given a WinForms synchronization context. It then shows the control and
 * reads what the helper draws through X11 window names and pixels. Picture returns that text, and
 * Playback parses its second line as the playback time. Until and Pump keep the message loop
 * running while the test thread waits. The last test counts helper processes to check that
 * disposing a control ends one helper and disposing the plug-in ends the rest.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using Xunit;

namespace MilestonePlugin.Tests
{
    /// <summary>Live and archive video: the player controls hold the stand-in helper's video window.</summary>
    public class VideoTests
    {
        private static readonly DateTime Recorded = new DateTime(2026, 1, 10, 8, 30, 0, DateTimeKind.Utc);

        [Fact]
        public void TheOnlineControlShowsTheLivePictureAndSwitchesVisualPtz()
        {
            using (var site = new Site())
            {
                IElementContainer[] cameras = Cameras(site);
                // Two controls are open at once, so the visual PTZ checks below show the answer
                // differs between the two cameras.
                using (VideoControl parking = Open(() => ((IPlayOnlineVideo)cameras[1].Element).GetOnlineVideoControl(cameras[1])))
                using (VideoControl control = Open(() => ((IPlayOnlineVideo)cameras[0].Element).GetOnlineVideoControl(cameras[0])))
                {
                    IntPtr video = X11.Children(control.Handle).Single();
                    // Dock Fill makes the control cover its form, and the helper's only child
                    // window must match the control's size.
                    Assert.Equal(control.Size, X11.SizeOf(video));
                    Assert.Equal(Color.DimGray.ToArgb(), X11.PixelAt(control.Handle, control.Width - 10, control.Height - 10).ToArgb());
                    // The picture text lists the camera name, LIVE, the PTZ position and the
                    // visual PTZ state, one per line.
                    Assert.Contains("Entrance\nLIVE\nPTZ 0, 0, 0\nVisual PTZ management off", Picture(control));

                    Assert.False(parking.HasVisualPtzManagement());
                    Assert.True(control.HasVisualPtzManagement());
                    control.TurnOnVisualPtzManagement();
                    // Switching takes effect only when the helper redraws, so the test pumps
                    // messages until the last line changes.
                    Until(() => Picture(control).EndsWith("Visual PTZ management on"));
                    control.TurnOffVisualPtzManagement();
                    Until(() => Picture(control).EndsWith("Visual PTZ management off"));
                }
            }
        }

        [Fact]
        public void TheArchiveControlSeeksWhenASecondOffStepsFramesPlaysAndPauses()
        {
            using (var site = new Site())
            {
                IElementContainer entrance = Cameras(site)[0];
                using (var control = (ArchiveVideoControl)Open(() =>
                {
                    ArchiveVideoControl made = ((IPlayArchiveVideo)entrance.Element).GetArchiveVideoControl(entrance);
                    // Before its video arrives, a frame step has nothing to step.
                    Assert.Null(made.GoToNextFrame());
                    return made;
                }))
                {
                    control.SyncArchiveTime(Recorded);
                    // A seek must land exactly on the requested time before frame steps are
                    // measured from it.
                    Until(() => Playback(control) == Recorded);
                    // One step adds 40 ms, which is 25 frames per second.
                    Assert.Equal(Recorded.AddMilliseconds(40), control.GoToNextFrame());
                    // 860 ms off: no seek.
                    control.SyncArchiveTime(Recorded.AddMilliseconds(900));
                    Pump(TimeSpan.FromSeconds(1));
                    // The position stayed at the stepped time plus 40 ms, so one step back returns
                    // exactly to Recorded.
                    Assert.Equal(Recorded, control.GoToPreviousFrame());

                    // A negative speed plays backwards, so the time must fall more than a second
                    // below Recorded.
                    control.SetSpeed(-2);
                    Until(() => Playback(control) < Recorded.AddSeconds(-1));
                    control.Pause();
                    Pump(TimeSpan.FromSeconds(1));
                    // A second of settling first, so any frame already under way has landed before
                    // the paused time is taken.
                    DateTime paused = Playback(control);
                    Pump(TimeSpan.FromSeconds(1));
                    Assert.Equal(paused, Playback(control));
                }
            }
        }

        [Fact]
        public void DisposingAPlayerControlEndsItsHelperAndDisposingThePluginEndsThePool()
        {
            using (var site = new Site())
            {
                IElementContainer entrance = Cameras(site)[0];
                // New settings after the cameras were filled: the cameras take the pool of the new settings.
                site.Plugin.SetConnectionSettings(Site.Connection.Replace("}", ",\"AuthType\":4}"));
                VideoControl control = Open(() => ((IPlayOnlineVideo)entrance.Element).GetOnlineVideoControl(entrance));
                // A snapshot of the helper processes this test process has started, taken while
                // the control is open.
                int[] before = Site.Helpers();

                control.Dispose();
                Until(() => before.Except(Site.Helpers()).Any());
                Pump(TimeSpan.FromSeconds(1));
                // The extra second lets a late second exit show up, so the count proves that
                // exactly one helper ended.
                Assert.Single(before.Except(Site.Helpers()));

                site.Plugin.Dispose();
                // Checked right after Dispose returns, with no waiting, so plug-in disposal must
                // already have ended every remaining helper.
                Assert.Empty(Site.Helpers());
            }
        }

        private static IElementContainer[] Cameras(Site site) =>
            site.Tree().Children.Where(child => child.Type == EType.Camera).ToArray();

        /// <summary>Makes the control on a UI thread, as the host does, and waits until the helper's picture is inside it.</summary>
        private static VideoControl Open(Func<VideoControl> make)
        {
            // Controls made after this find a WinForms synchronization context on the test thread,
            // as they would on the host's UI thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            VideoControl control = make();
            control.Dock = DockStyle.Fill;
            Host.Show(control);
            // The PTZ line appears in the picture text only once the helper has drawn inside the
            // control.
            Until(() => Picture(control).Contains("PTZ"));
            return control;
        }

        /// <summary>What the helper's window inside the control draws.</summary>
        private static string Picture(Control control) =>
            X11.Names(control.Handle).FirstOrDefault(name => name.Contains("\n")) ?? string.Empty;

        /// <summary>
        /// Uses the second picture line, parsed in invariant culture and kept as UTC; this only
        /// works for archive pictures, where that line is a timestamp rather than LIVE.
        /// </summary>
        private static DateTime Playback(Control control) =>
            DateTime.ParseExact(Picture(control).Split('\n')[1], "yyyy-MM-dd HH:mm:ss.fff 'UTC'", CultureInfo.InvariantCulture,
                                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        /// <summary>Runs the host's message loop until done holds, for at most a minute.</summary>
        private static void Until(Func<bool> done)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                // Fails with Timed out once a minute passes; done is checked before each 50 ms
                // pump, so it runs about twenty times a second.
                Assert.True(watch.Elapsed < TimeSpan.FromMinutes(1), "Timed out");
                Pump(TimeSpan.FromMilliseconds(50));
            }
        }

        private static void Pump(TimeSpan time)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < time)
            {
                // DoEvents every 10 ms lets window messages and work posted to the synchronization
                // context run while the test thread waits.
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }
}
