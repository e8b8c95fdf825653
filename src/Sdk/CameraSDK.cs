/*
 * Holds one camera item and refreshes that camera's status by asking its owning recording server;
 * JSON serialization leaves the parent link out.
 */
using TallaRen.Timex.SDK;
using JetBrains.Annotations;
using Newtonsoft.Json;
using PostSharp.Aspects;
using PostSharp.Serialization;

using TallaRen.Timex.Shared.CommonClasses;

using VideoOS.Platform.Data;

using VideoOS.Platform.SDK.StatusClient.StatusEventArgs;
using Item = VideoOS.Platform.Item;

namespace TallaRen.MilestonePlugin.Sdk
{
    [JsonObject()]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public sealed class CameraSDK
    {
        public CameraSDK(Item camera)
        {
            CameraItem = camera;
        }

        /// <summary>
        /// Not serialized, so JSON output carries only the camera item and its last status.
        /// </summary>
        [JsonIgnore]
        public RecordingServerSDK Parent { get; set; }

        public Item CameraItem { get; set; }

        public CameraStateChangedEventArgs CameraStatus { get; set; }

        /// <summary>
        /// Parent must be assigned first, or this throws NullReferenceException; the result
        /// replaces any earlier status.
        /// </summary>
        public void UpdateCameraStatus()
        {
            CameraStatus = Parent.GetCameraStatus(CameraItem.FQID);
        }
    }
}
