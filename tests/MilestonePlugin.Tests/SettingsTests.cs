/*
 * Checks the plug-in's settings surface: its MEF metadata, connection settings JSON that
 * round-trips and fills defaults for missing keys, and the pages for connection, element, alarm
 * and data settings. Each test loads a fresh plug-in through Host and shows the page in a form. It
 * then sets or reads JSON and inspects the DevExpress editors by name, or the PropertyGrid through
 * AssertShows. Counting SettingsChanged events separates loading JSON, which the alarm and data
 * pages must not report, from edits, which they must.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Newtonsoft.Json.Linq;
using TallaRen.MilestonePlugin;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Attributes;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using Xunit;

namespace MilestonePlugin.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The wizard test expects this AuthType value to appear in the look-up as the text
        /// Windows.
        /// </summary>
        private const string Connection = "{\"Ip\":\"127.0.0.2\",\"Login\":\"admin\",\"Password\":\"secret\",\"AuthType\":2}";

        [Fact]
        public void MefFindsThePluginWithItsAttribute()
        {
            var export = Host.LoadExport();

            Assert.Equal("Milestone", export.Metadata["Name"]);
            Assert.Equal(EGroup.Dvr, export.Metadata["Group"]);
            Assert.Equal("b3b0ba6e-36e1-4bf5-8e49-3705878b76bc", export.Metadata["Id"]);
            Assert.NotNull(export.Value);
        }

        [Fact]
        public void ConnectionSettingsAreKept()
        {
            IPlugin plugin = Host.Load();

            plugin.SetConnectionSettings(Connection);

            // DeepEquals compares parsed tokens, so key order and whitespace in the returned JSON
            // may differ, but every key and value, the password included, must survive.
            Assert.True(JToken.DeepEquals(JObject.Parse(Connection), JObject.Parse(plugin.GetConnectionSettings())));
        }

        [Fact]
        public void ConnectionSettingsMissingFromTheJsonKeepTheirDefaults()
        {
            IPlugin plugin = Host.Load();

            // Only Login is given, so Ip and AuthType must come from the plug-in's own defaults,
            // checked below.
            plugin.SetConnectionSettings("{\"Login\":\"admin\"}");

            JObject settings = JObject.Parse(plugin.GetConnectionSettings());
            Assert.Equal("127.0.0.1", (string)settings["Ip"]);
            Assert.Equal("admin", (string)settings["Login"]);
            // Compared as ints because the settings JSON stores the authentication scheme as a
            // number, not a name.
            Assert.Equal((int)AuthenticationSchemes.Basic, (int)settings["AuthType"]);
        }

        [Fact]
        public void WizardOpensWithTheStoredSettingsAndReportsEdits()
        {
            IPlugin plugin = Host.Load();
            plugin.SetConnectionSettings(Connection);

            SettingsControl page = Host.Show(plugin.GetConnectionSettingsControl(EAppearanceType.Wizard));
            int changes = 0;
            // Subscribed only after the page was made from the stored settings, so just the two
            // edits below are counted.
            page.SettingsChanged += (sender, e) => changes++;

            Assert.Equal("127.0.0.2", Host.Find<TextEdit>(page, "textEditServerAddress").Text);
            Assert.Equal("admin", Host.Find<TextEdit>(page, "textEditLogin").Text);
            Assert.Equal("Windows", Host.Find<LookUpEdit>(page, "lookUpEditAuthType").Text);
            Assert.Contains(ResManager.VideoControlAddress, Host.Labels(page));

            Host.Find<TextEdit>(page, "textEditLogin").Text = "operator";
            LookUpEdit authType = Host.Find<LookUpEdit>(page, "lookUpEditAuthType");
            // FindStringExact gives the index of the item whose display text is exactly Basic;
            // assigning it is the second edit.
            authType.SelectedIndex = authType.FindStringExact("Basic");

            JObject settings = JObject.Parse(page.GetSettings());
            Assert.Equal("operator", (string)settings["Login"]);
            // No editor for the password is touched, yet GetSettings must still return the stored
            // value unchanged.
            Assert.Equal("secret", (string)settings["Password"]);
            Assert.Equal((int)AuthenticationSchemes.Basic, (int)settings["AuthType"]);
            // One event for the login text and one for the authentication look-up.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void ConnectionSettingsPageShowsAndReturnsWhatItIsGiven()
        {
            SettingsControl page = Host.Show(Host.Load().GetConnectionSettingsControl(EAppearanceType.Settings));

            page.SetSettings(Connection);

            // Unlike the element pages below, this page is only compared by parsed JSON, so its
            // output may reorder or reformat keys.
            Assert.True(JToken.DeepEquals(JObject.Parse(Connection), JObject.Parse(page.GetSettings())));
            AssertShows(page, "Login", ResManager.LoginName, "admin");
        }

        [Fact]
        public void ElementPagesShowAndReturnTheElementSettings()
        {
            IPlugin plugin = Host.Load();
            ElementContainer root = Host.Fill(plugin);
            // Each tuple holds the element type, its JSON, a property of the grid's object, that
            // property's expected display name, and its expected value.
            var pages = new[]
            {
                (EType.Root, "{\"ProductLicense\":\"L-1\",\"ProductVersion\":\"23.1\"}", "ProductVersion", ResManager.Version, "23.1"),
                (EType.Camera, "{\"CameraName\":\"Gate\",\"HasPTZ\":true,\"CameraID\":\"c1\"}", "CameraName", ResManager.Name, "Gate"),
                (EType.MilestoneRecordingServer, "{\"RecordingServerName\":\"Rec\",\"RecordingServerID\":\"r1\"}", "RecordingServerID", ResManager.ID, "r1")
            };

            foreach (var (type, json, property, label, value) in pages)
            {
                SettingsControl page = Host.Show(plugin.GetSettingsControl(root, type));
                page.SetSettings(json);

                // Plain string equality: an element page must hand back the JSON text exactly as
                // it was given, key order included.
                Assert.Equal(json, page.GetSettings());
                AssertShows(page, property, label, value);
            }

            // Neither call may return a page: an element type with no settings page and an
            // appearance value the plug-in does not handle must both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => plugin.GetSettingsControl(root, EType.ExternalElement));
            Assert.Throws<ArgumentException>(() => plugin.GetConnectionSettingsControl((EAppearanceType)5));
        }

        [Fact]
        public void SendAlarmPageLoadsQuietlyAndReportsEdits()
        {
            ElementContainer root = Host.Fill(Host.Load(), (EType.Camera, "c1", "Gate"));
            // The camera element that FillElements created must implement ISendAlarm, otherwise
            // this cast throws.
            SettingsControl page = Host.Show(((ISendAlarm)root.Children[0].Element).GetSettingsSendAlarmControl());
            int changes = 0;
            page.SettingsChanged += (sender, e) => changes++;

            page.SetSettings("{\"Name\":\"Door\",\"Type\":\"Access\",\"Message\":\"Forced\",\"State\":4,\"StateName\":\"InProgress\",\"Description\":\"Back door\"}");

            // SetSettings filled every editor without raising SettingsChanged.
            Assert.Equal(0, changes);
            Assert.Equal("Door", Host.Find<TextEdit>(page, "textEditAlarmName").Text);
            Assert.Equal("InProgress", Host.Find<LookUpEdit>(page, "lookUpEditAlarmState").Text);
            Assert.Contains(ResManager.AlarmState, Host.Labels(page));

            LookUpEdit state = Host.Find<LookUpEdit>(page, "lookUpEditAlarmState");
            state.SelectedIndex = state.FindStringExact("Closed");

            JObject settings = JObject.Parse(page.GetSettings());
            // Choosing Closed must rewrite both the numeric State and StateName, while Name keeps
            // its loaded value.
            Assert.Equal(11, (int)settings["State"]);
            Assert.Equal("Closed", (string)settings["StateName"]);
            Assert.Equal("Door", (string)settings["Name"]);
            // Only at least one event is required, since the test does not fix how many events one
            // look-up selection raises.
            Assert.True(changes > 0);
        }

        [Fact]
        public void SendDataPageLoadsQuietlyAndReportsEdits()
        {
            ElementContainer root = Host.Fill(Host.Load(), (EType.Camera, "c1", "Gate"));
            SettingsControl page = Host.Show(((ISendData)root.Children[0].Element).GetSettingsSendDataControl());
            int changes = 0;
            page.SettingsChanged += (sender, e) => changes++;

            page.SetSettings("{\"Name\":\"Plate\",\"Type\":\"LPR\",\"Message\":\"AB123\"}");

            Assert.Equal(0, changes);
            Assert.Equal("AB123", Host.Find<TextEdit>(page, "textEditEventMessage").Text);
            Assert.Contains(ResManager.EventName, Host.Labels(page));

            Host.Find<TextEdit>(page, "textEditEventMessage").Text = "CD456";

            // Exact text: the data page writes the keys back in their loaded order, with only
            // Message replaced.
            Assert.Equal("{\"Name\":\"Plate\",\"Type\":\"LPR\",\"Message\":\"CD456\"}", page.GetSettings());
            Assert.Equal(1, changes);
        }

        private static void AssertShows(Control page, string property, string label, string value)
        {
            // The page must hold exactly one PropertyGrid as a direct child; its SelectedObject is
            // the object the page shows.
            object shown = page.Controls.OfType<PropertyGrid>().Single().SelectedObject;
            // TypeDescriptor supplies the display name the grid shows, so the label is compared
            // with the localised ResManager text rather than the property name.
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(shown)[property];
            Assert.Equal(label, descriptor.DisplayName);
            Assert.Equal(value, descriptor.GetValue(shown));
        }
    }
}
