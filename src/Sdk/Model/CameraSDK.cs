/*
 * JSON-bound pair of a camera's descriptive item and its current status flags.
 */
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Sdk.Model
{
    [JsonObject]
    internal class CameraSDK
    {
        public CameraItem CameraItem { get; set; }

        public CameraStatus CameraStatus { get; set; }
    }
}
