/*
 * JSON-bound recording server item paired with a flag saying whether it is connected.
 */
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Sdk.Model
{
    [JsonObject]
    internal class RecordingServerSDK
    {
        public RecordingServerItem RecordingServerItem { get; set; }

        public bool IsConnected { get; set; }
    }
}
