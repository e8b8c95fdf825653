using System.Windows.Forms;
using Newtonsoft.Json;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.SDK.ExternalSystem.UI;

namespace TallaRen.MilestonePlugin.UI
{
    /// <summary>
    /// A settings page that shows one properties object in a grid, each row labelled by the
    /// property's DXDisplayName, and trades the object with the host as JSON.
    /// </summary>
    internal abstract class PropertiesSettingsControl<T> : SettingsControl where T : new()
    {
        private readonly PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
        private T properties = new T();

        protected PropertiesSettingsControl()
        {
            grid.SelectedObject = properties;
            grid.PropertyValueChanged += (sender, e) => FireSettingsChangedEvent();
            Controls.Add(grid);
        }

        public override string GetSettings() => JsonConvert.SerializeObject(properties);

        /// <summary>
        /// One page serves every element of its type, so each call starts from a new object and
        /// nothing is carried over from the element shown before.
        /// </summary>
        public override void SetSettings(string settings)
        {
            properties = settings == null ? new T() : JsonConvert.DeserializeObject<T>(settings);
            grid.SelectedObject = properties;
        }
    }

    internal sealed class MileStoneCameraSettingsControl : PropertiesSettingsControl<CameraProperties> { }

    internal sealed class ConnectionSettingsControl : PropertiesSettingsControl<ConnectionSettings> { }

    internal sealed class MileStoneDvrPropertiesControl : PropertiesSettingsControl<DvrProperties> { }

    internal sealed class MileStoneRecordingServerSettingsControl : PropertiesSettingsControl<RecordingServerProperties> { }
}
