using System;
using System.Linq;
using System.Reactive.Linq;
using TallaRen.Timex.Common.Others;
using Newtonsoft.Json;
using VideoOS.Platform;
using VideoOS.Platform.ConfigurationItems;
using VideoOS.Platform.SDK.Config;
using VideoOS.Platform.SDK.Proxy.Status2;
using VideoOS.Platform.SDK.StatusClient;
using VideoOS.Platform.SDK.StatusClient.StatusEventArgs;

namespace TallaRen.MilestonePlugin.Sdk
{
    /// <summary>
    /// A wrapper class for recording server management.
    /// </summary>
    [JsonObject]
    public sealed class RecordingServerSDK : IDisposable
    {
        /// <summary>
        /// Gets or sets the recording server item.
        /// </summary>
        public Item RecordingServerItem { get; set; }

        /// <summary>
        /// Gets or sets whether the recording server is connected.
        /// </summary>
        public bool IsConnected { get; set; }

        [JsonIgnore] private readonly string Token;
        [JsonIgnore] public RecorderStatusService2 RecordingStatusService;
        [JsonIgnore] private StatusSession statusSession;
        [JsonIgnore] private IDisposable subscribe;

        /// <summary>
        /// A wrapper class for recording server management.
        /// </summary>
        public RecordingServerSDK(Item server)
        {
            RecordingServerItem = server;
            RecordingStatusService = new RecorderStatusService2(RecordingServerItem.FQID.ServerId.Uri);
            // The token is read once here and reused for every status request. The parameterless
            // constructor leaves the token, service and session null.
            Token = RecordingServerItem.FQID.ServerId.UserContext.GetLoginSettings(RecordingServerItem.FQID).Token;
        }

        /// <summary>
        /// A wrapper class for recording server management.
        /// </summary>
        public RecordingServerSDK() { }

        public void Dispose()
        {
            RecordingStatusService?.Dispose();
            statusSession?.Dispose();
            subscribe?.Dispose();
        }

        /// <summary>
        /// Returns camera status information.
        /// </summary>
        public CameraStateChangedEventArgs GetCameraStatus(FQID cameraFqid)
        {
            // IsConnected changes only when set directly or by the session subscription. Before
            // that it is false, so this returns null.
            if (!IsConnected)
            {
                return null;
            }

            // The status object is converted by a JSON round-trip, so only properties with
            // matching names are carried over. The request holds one camera id, and First() throws
            // if the returned array is empty.
            return JsonConvert.DeserializeObject<CameraStateChangedEventArgs>(JsonConvert.SerializeObject(RecordingStatusService.GetCurrentDeviceStatus(this.Token, cameraFqid.ObjectId.ToIEnumerable().ToArray()).CameraDeviceStatusArray.First()));
        }

        /// <summary>
        /// Connects to the recording server, according to desired events.
        /// </summary>
        public void SubscibeAndStartSession(Item recordingServer)
        {
            statusSession = new StatusSession(recordingServer);

            // The handler is attached before StartSession so the first connection state change is
            // caught. Any state other than Connected sets IsConnected to false.
            subscribe = Observable
                .FromEventPattern<ConnectionStateChangedEventArgs>(e => statusSession.ConnectionStateChanged += e, e => statusSession.ConnectionStateChanged -= e)
                .Subscribe(e => IsConnected = e.EventArgs.ConnectionState == ConnectStates.Connected);

            statusSession.StartSession();
        }
    }
}
