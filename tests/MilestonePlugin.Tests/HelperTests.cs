/*
 * Checks the plug-in's DVR and camera jobs against a site whose state the tests change through
 * site.Edit and inspect through site.Read. Each test makes its own Site in a using block. It gets
 * a tree either from site.Tree() or from Host.Fill followed by ReadConfiguration, then casts the
 * tree's elements to the interaction interfaces it calls. The children come in the order the
 * configuration test asserts: Entrance, Parking, Loading dock, Recorder 1, Recorder 2. The other
 * tests index root.Children by that order. Site.Helpers() gives the process ids of running
 * helpers, which the last two tests count and kill.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Grpc.Core;
using Newtonsoft.Json.Linq;
using TallaRen.MilestonePlugin;
using TallaRen.MilestonePlugin.Elements;
using TallaRen.Timex.Common.Controllers;
using TallaRen.Timex.Common.ExternalSystems;
using TallaRen.Timex.Common.Commands;
using TallaRen.Timex.SDK.Events;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Events;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using Xunit;
using static TallaRen.Timex.SDK.ExternalSystem.EExternalSystemStatus;

namespace MilestonePlugin.Tests
{
    /// <summary>The DVR and camera jobs, through the stand-in helper and its site file.</summary>
    public class HelperTests
    {
        /// <summary>
        /// Entrance's CameraID, expected in the settings of the first child.
        /// </summary>
        private const string Entrance = "c4a3e5b0-0000-4000-8000-000000000001";

        /// <summary>
        /// CancellationToken.None can never be cancelled, so every status update here runs to its
        /// end.
        /// </summary>
        private static readonly ICanceler Canceler = new CancellationTokenCanceler(CancellationToken.None);

        [Fact]
        public void ConnectionTestPassesWithTheSiteLoginAndFailsWithAWrongPassword()
        {
            using (var site = new Site())
            using (var refused = new Site(Site.Connection.Replace("secret", "wrong")))
            {
                // With the right login the returned task must already be complete when the call
                // returns; nothing awaits it.
                Assert.True(site.Plugin.TestConnectionAsync(CancellationToken.None).IsCompleted);
                // The plug-in throws before it returns a task.
                Action test = () => refused.Plugin.TestConnectionAsync(CancellationToken.None);
                // Assert.Throws passes only for exactly Exception, not a subclass of it.
                Exception error = Assert.Throws<Exception>(test);
                Assert.Equal(ResManager.ConnectFailed, error.Message);
            }
        }

        [Fact]
        public void ReadConfigurationGivesTheSiteCamerasThenServersAndTheLicence()
        {
            using (var site = new Site())
            {
                ElementContainer root = Host.Fill(site.Plugin);

                site.Plugin.ReadConfiguration(root, Site.Operator);

                // Cameras come first, then recording servers, each group in site order.
                List<IElement> children = ((IComposite)root.Element).GetChildren().ToList();
                Assert.Equal(new[] { "Entrance", "Parking", "Loading dock", "Recorder 1", "Recorder 2" }, children.Select(child => child.Name));
                // Cameras are ExternalElement, not Camera.
                Assert.Equal(new[] { EType.ExternalElement, EType.ExternalElement, EType.ExternalElement, EType.RecordingServer, EType.RecordingServer },
                             children.Select(child => child.Type).ToArray());
                // Only Entrance has PTZ.
                Assert.Equal(new[] { true, false, false }, children.Take(3).Select(child => (bool)JObject.Parse(child.GetSettings())["HasPTZ"]));
                JObject camera = JObject.Parse(children[0].GetSettings());
                Assert.Equal(Entrance, (string)camera["CameraID"]);
                Assert.Equal("Entrance", (string)camera["CameraName"]);
                // children[4] is the second recording server, Recorder 2.
                JObject server = JObject.Parse(children[4].GetSettings());
                Assert.Equal("5d0e3a40-0000-4000-8000-000000000002", (string)server["RecordingServerID"]);
                Assert.Equal("Recorder 2", (string)server["RecordingServerName"]);
                // The licence and the product version are held in the root element's settings.
                JObject dvr = JObject.Parse(root.Element.GetSettings());
                Assert.Equal("M01-C02-231-01-ABCDEF", (string)dvr["ProductLicense"]);
                Assert.Equal("23.1.0", (string)dvr["ProductVersion"]);
            }
        }

        [Fact]
        public void ReconfigureDropsACameraRemovedFromTheSiteAndQueuesASync()
        {
            using (var site = new Site())
            {
                ElementContainer root = Host.Fill(site.Plugin);
                site.Plugin.ReadConfiguration(root, Site.Operator);
                // The element is kept before the site changes, because after Reconfigure it is no
                // longer among the children and IsDeleted can only be read on this object.
                var dock = (CameraElement)((IComposite)root.Element).GetChildren().Single(child => child.Name == "Loading dock");
                site.Edit(json => json["Cameras"].Single(camera => (string)camera["Name"] == "Loading dock").Remove());

                ((IReconfigure)root.Element).Reconfigure(root, null, Site.Operator);

                Assert.True(dock.IsDeleted);
                Assert.Equal(new[] { "Entrance", "Parking", "Recorder 1", "Recorder 2" }, ((IComposite)root.Element).GetChildren().Select(child => child.Name));
                // The queued sync is the pair of the root container's Id and "operator".
                Assert.Contains((root.Id, "operator"), OperationsController.SyncConfigOperations);
            }
        }

        [Fact]
        public void UpdateStatusShowsTheSiteAndWaitsASecondBeforeTheNext()
        {
            using (var site = new Site())
            {
                // The event server is marked disconnected before the tree is built.
                site.Edit(json => json["EventServerConnected"] = false);
                ElementContainer root = site.Tree();

                ((IStatus)root.Element).UpdateStatus(root, root.SelfWithChildren().ToList(), Canceler);

                // The root shows two statuses at once. Each child shows one, in tree order: Ok,
                // Recording, Error, Working, Active.
                Assert.Equal(new[] { Working, StreamNotReady }, root.Element.Statuses.ToArray());
                Assert.Equal(new[] { Ok, EExternalSystemStatus.Recording, Error, Working, Active },
                             root.Children.Select(child => child.Element.Statuses.Single()).ToArray());

                // The file now says connected, but an update made at once must leave the root's
                // statuses as the first update set them.
                site.Edit(json => json["EventServerConnected"] = true);
                ((IStatus)root.Element).UpdateStatus(root, root.SelfWithChildren().ToList(), Canceler);
                Assert.Equal(new[] { Working, StreamNotReady }, root.Element.Statuses.ToArray());
            }
        }

        [Fact]
        public void UpdateStatusWithARefusedLoginShowsActiveAndThrows()
        {
            using (var site = new Site())
            {
                // The tree comes from the working site. The plug-in with the wrong password then
                // fills that same root, with null plug-in info.
                ElementContainer root = site.Tree();
                using (var refused = new Site(Site.Connection.Replace("secret", "wrong")))
                {
                    refused.Plugin.FillElements(null, root);

                    Assert.Throws<ConnectionException>(() => ((IStatus)root.Element).UpdateStatus(root, root.SelfWithChildren().ToList(), Canceler));

                    // After the refused login the cameras are Unknown, while the root and both
                    // servers show Active.
                    Assert.Equal(new[] { Active }, root.Element.Statuses.ToArray());
                    Assert.Equal(new[] { Unknown, Unknown, Unknown, Active, Active }, root.Children.Select(child => child.Element.Statuses.Single()).ToArray());
                }
            }
        }

        [Fact]
        public void GetEventsGivesEventsAndAlarmsAfterTheTimeInOrderWithTheirSources()
        {
            using (var site = new Site())
            {
                ElementContainer root = site.Tree();

                // Events are asked for after 08:00 UTC, in the UTC zone.
                List<Event> events = ((ICollectEvents)root.Element)
                    .GetEvents(root, new DateTime(2026, 1, 10, 8, 0, 0, DateTimeKind.Utc), TimeZoneInfo.Utc, Site.Operator).ToList();

                // In time order: the 08:10 motion event on the root, the 08:20 alarm on Loading
                // dock, then the 08:30 event on Entrance.
                Assert.Equal(new[] { "Motion in zone 2", "Camera housing opened", "External Event Entrance" }, events.Select(item => item.Description));
                Assert.Equal(new[] { EEventTypes.EventOther, EEventTypes.AlarmOther, EEventTypes.EventOther }, events.Select(item => item.Type).ToArray());
                Assert.Equal(new[] { "Milestone", "Loading dock", "Entrance" }, events.Select(item => item.Source.Name));
                Assert.Equal(new DateTime(2026, 1, 10, 8, 10, 0, DateTimeKind.Utc), events[0].TimeUtc);
            }
        }

        [Fact]
        public void RecordAndStopRecordChangeTheStatusAndTheArchive()
        {
            using (var site = new Site())
            {
                ElementContainer root = site.Tree();
                IElementContainer entrance = root.Children[0];
                // Starting a minute back puts the new recording's begin inside the asked range and
                // inside the InRange check.
                DateTime from = DateTime.UtcNow.AddMinutes(-1);

                ((IRecord)entrance.Element).Record(entrance, Site.Operator);

                ((IStatus)root.Element).UpdateStatus(root, root.SelfWithChildren().ToList(), Canceler);
                Assert.Equal(EExternalSystemStatus.Recording, entrance.Element.Statuses.Single());
                // Single: the range holds just the interval that Record began.
                var recording = ((IPlayArchiveVideo)entrance.Element).GetArchiveIntervals(entrance, from, DateTime.UtcNow.AddMinutes(1), Site.Operator).Single();
                Assert.InRange(recording.BeginUTC, from, DateTime.UtcNow);

                ((IRecord)entrance.Element).StopRecord(entrance, Site.Operator);

                // The wait is over a second, so this update is not taken as following at once
                // after the previous one.
                Thread.Sleep(1100);
                ((IStatus)root.Element).UpdateStatus(root, root.SelfWithChildren().ToList(), Canceler);
                Assert.Equal(Ok, entrance.Element.Statuses.Single());
                DateTime stopped = DateTime.UtcNow;
                // The 50 ms gap makes the query time later than stopped. An end that followed the
                // query time would fail the EndUTC check; an end fixed at the stop passes.
                Thread.Sleep(50);
                var recorded = ((IPlayArchiveVideo)entrance.Element).GetArchiveIntervals(entrance, from, DateTime.UtcNow.AddMinutes(1), Site.Operator).Single();
                Assert.Equal(recording.BeginUTC, recorded.BeginUTC);
                Assert.True(recorded.EndUTC < stopped);
            }
        }

        [Fact]
        public void PtzMoveMovesTheStoredPosition()
        {
            using (var site = new Site())
            {
                ElementContainer root = site.Tree();

                // The move has been stored when the call returns, and an error the helper reports reaches the caller.
                ((IPtz)root.Children[0].Element).PtzMove(root.Children[0], 5, -3, 2, Site.Operator);
                // Cameras[0] in the file is Entrance, and its stored Pan, Tilt and Zoom must be 5,
                // -3 and 2.
                JToken camera = site.Read()["Cameras"][0];
                Assert.Equal(new[] { 5, -3, 2 }, new[] { "Pan", "Tilt", "Zoom" }.Select(key => (int)camera[key]));

                // Once Entrance is gone from the file the helper reports an error. The error is
                // thrown to the caller, unlike the unreachable-helper case below, which gives a
                // fallback.
                site.Edit(edited => edited["Cameras"][0].Remove());
                Assert.Throws<RpcException>(() => ((IPtz)root.Children[0].Element).PtzMove(root.Children[0], 1, 1, 1, Site.Operator));
            }
        }

        [Fact]
        public void SentAlarmsAndDataComeBackThroughGetEvents()
        {
            using (var site = new Site())
            {
                ElementContainer root = site.Tree();
                IElementContainer entrance = root.Children[0];
                // Starting at now keeps only what this test sends.
                DateTime from = DateTime.UtcNow;

                ((ISendAlarm)entrance.Element).SendAlarm(entrance, "{\"Name\":\"Door\",\"Type\":\"Access\",\"Message\":\"Forced\",\"State\":4,\"StateName\":\"InProgress\",\"Description\":\"Back door\"}", Site.Operator);
                ((ISendData)entrance.Element).SendData(entrance, "{\"Name\":\"Plate\",\"Type\":\"LPR\",\"Message\":\"AB123\"}", Site.Operator);
                // What the settings leave out is sent empty.
                ((ISendAlarm)entrance.Element).SendAlarm(entrance, "{\"Name\":\"Door forced\"}", Site.Operator);
                ((ISendData)entrance.Element).SendData(entrance, null, Site.Operator);

                // Events come back in the order sent. Each Description is the Message, or empty
                // where none was given. Alarms are AlarmOther and data is EventOther.
                List<Event> events = ((ICollectEvents)root.Element).GetEvents(root, from, TimeZoneInfo.Utc, Site.Operator).ToList();
                Assert.Equal(new[] { "Forced", "AB123", "", "" }, events.Select(item => item.Description));
                Assert.Equal(new[] { EEventTypes.AlarmOther, EEventTypes.EventOther, EEventTypes.AlarmOther, EEventTypes.EventOther }, events.Select(item => item.Type).ToArray());
                // Same checks identity: each event's Source is the very container passed to the
                // send.
                Assert.All(events, item => Assert.Same(entrance, item.Source));
                // Last.Previous is the alarm before the last, so it is the first SendAlarm.
                // Json.NET reads the integer State as a long, hence 4L.
                JToken alarm = site.Read()["Alarms"].Last.Previous;
                Assert.Equal(new object[] { "Door", "Access", 4L, "InProgress", "Back door" },
                             new[] { "Name", "Type", "State", "StateName", "Description" }.Select(key => ((JValue)alarm[key]).Value));
            }
        }

        [Fact]
        public void DisposingThePluginAndEndingAConnectionTestEndTheirHelpers()
        {
            using (var site = new Site())
            {
                site.Tree();
                // Building the tree starts one helper.
                Assert.Single(Site.Helpers());

                site.Plugin.TestConnectionAsync(CancellationToken.None);
                // A connection test leaves no extra helper running.
                Assert.Single(Site.Helpers());

                site.Plugin.Dispose();
                Assert.Empty(Site.Helpers());
            }
        }

        [Fact]
        public void AnUnreachableHelperGivesTheFallbackThenIsStartedAgain()
        {
            using (var site = new Site())
            {
                ElementContainer root = site.Tree();
                IElementContainer entrance = root.Children[0];
                // The ids from Site.Helpers() are process ids; the single helper is killed and
                // waited for.
                Process helper = Process.GetProcessById(Site.Helpers().Single());
                helper.Kill();
                helper.WaitForExit();

                var archive = (IPlayArchiveVideo)entrance.Element;
                // The first call after the kill gives null. The next call gets one interval again,
                // and one helper is running once more.
                Assert.Null(archive.GetArchiveIntervals(entrance, new DateTime(2026, 1, 1), DateTime.UtcNow, Site.Operator));
                Assert.Single(archive.GetArchiveIntervals(entrance, new DateTime(2026, 1, 1), DateTime.UtcNow, Site.Operator));
                Assert.Single(Site.Helpers());
            }
        }
    }
}
