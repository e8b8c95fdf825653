/*
 * JSON-bound camera state flags; CameraElement.UpdateStatus maps a disabled or stopped camera, or
 * any error, to Error, and otherwise to Recording or Ok.
 */
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Sdk.Model
{
    [JsonObject]
    internal class CameraStatus
    {
        public bool Enabled { get; set; }

        public bool Started { get; set; }

        public bool Error { get; set; }

        public bool ErrorNoConnection { get; set; }

        public bool Recording { get; set; }
    }
}
