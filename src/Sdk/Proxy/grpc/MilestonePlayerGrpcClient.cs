/*
 * Implements IMileStone by forwarding each call as one request to a remote player executor service
 * over the gRPC channel that GrpcClientBase opens. Every method blocks until the reply arrives,
 * using GetAwaiter().GetResult() or ResponseAsync.Result. Because of that, service failures
 * surface on the calling thread as exceptions, and those read through .Result arrive wrapped in an
 * AggregateException. Outgoing DateTime values are re-tagged as UTC, while incoming Timestamps
 * come back as UTC DateTimes. EmptyConnect is the only method that catches errors; it reports
 * reachability as a bool.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TallaRen.MilestonePlugin.Sdk;
using Google.Protobuf.WellKnownTypes;
using TallaRen.Timex.Common.Others.GrpcHelp;
using MilestonePlugin;
using TallaRen.Timex.Messaging.Contracts.VideoArchive;

namespace TallaRen.MilestonePlugin.Sdk.Proxy.grpc
{
    internal sealed class MilestonePlayerGrpcClient : GrpcClientBase, IMileStone
    {
        private readonly MilestonePlayerExecutor.MilestonePlayerExecutorService.MilestonePlayerExecutorServiceClient client;

        /// <summary>
        /// The generated client is bound to the Channel created by the base class from
        /// connectionSettings, so all calls share that one channel.
        /// </summary>
        public MilestonePlayerGrpcClient(string connectionSettings) : base(connectionSettings) =>
            client = new MilestonePlayerExecutor.MilestonePlayerExecutorService.MilestonePlayerExecutorServiceClient(Channel);

        /// <summary>
        /// The URI is sent as its string form, and the credentials travel in the request unchanged.
        /// </summary>
        public void Initialize(Uri pUri, string pLogin, string password, string authType) =>
            client.InitializeAsync(new MilestonePlayerExecutor.InitializeRequest
            {
                Uri = pUri.ToString(),
                Login = pLogin,
                Password = password,
                AuthType = authType,
            }).GetAwaiter().GetResult();

        public void Connect() =>
            client.ConnectAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        /// <summary>
        /// The service returns a repeated string field, which is copied into a new list; an empty
        /// reply gives an empty list.
        /// </summary>
        public List<string> GetCameraItemsWithStatus()
         => client.GetCameraItemsWithStatusAsync(new MilestonePlayerExecutor.EmptyRequest()).ResponseAsync.Result.Items.ToList();

        public List<string> GetRecordingServers()
         => client.GetRecordingServersAsync(new MilestonePlayerExecutor.EmptyRequest()).ResponseAsync.Result.Items.ToList();

        /// <summary>
        /// The tuple holds the license first and the version second.
        /// </summary>
        public (string, string) GetServerInfo()
        {
            var response = client.GetServerInfoAsync(new MilestonePlayerExecutor.EmptyRequest()).ResponseAsync.Result;
            return (response.ProductLicense, response.ProductVersion);
        }

        public void LoadElements() =>
            client.LoadElementsAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        /// <summary>
        /// The answer is the reply's single Bool field.
        /// </summary>
        public bool IsEventServerConnect() =>
            client.IsEventServerConnectAsync(new MilestonePlayerExecutor.EmptyRequest()).ResponseAsync.Result.Bool;

        public void StartRecord(string cameraId) =>
            client.StartRecordAsync(new MilestonePlayerExecutor.CameraIdReqest
            {
                CameraId = cameraId
            }).GetAwaiter().GetResult();

        public void StopRecord(string cameraId) =>
            client.StopRecordAsync(new MilestonePlayerExecutor.CameraIdReqest
            {
                CameraId = cameraId
            }).GetAwaiter().GetResult();

        public void SendDataToServer(string eventName, string eventType, string eventMessage, string cameraID) =>
            client.SendDataToServerAsync(new MilestonePlayerExecutor.SendDataToServerRequest
            {
                EventName = eventName,
                EventType = eventType,
                EventMessage = eventMessage,
                CameraId = cameraID
            }).GetAwaiter().GetResult();

        public void SendAlarmToServer(string alarmName, string alarmType, string alarmMessage, ushort state, string stateName, string description, string cameraID) =>
            client.SendAlarmToServerAsync(new MilestonePlayerExecutor.SendAlarmToServerRequest
            {
                AlarmName = alarmName,
                AlarmType = alarmType,
                AlarmMessage = alarmMessage,
                State = state,
                StateName = stateName,
                Description = description,
                CameraId = cameraID
            }).GetAwaiter().GetResult();


        /// <summary>
        /// Timestamp.FromDateTime throws unless Kind is Utc. Rebuilding from Ticks keeps the clock
        /// value and only changes the Kind, so 10:00 Local is sent as 10:00Z with no offset
        /// applied.
        /// </summary>
        public List<string> LoadAlarms(DateTime loadFrom) =>
            client.LoadAlarmsAsync(new MilestonePlayerExecutor.DateRequest
            {
                DateTime = Timestamp.FromDateTime(new DateTime(loadFrom.Ticks, DateTimeKind.Utc))
            }).ResponseAsync.Result.Items.ToList();

        /// <summary>
        /// Same UTC re-tagging as LoadAlarms, which avoids FromDateTime rejecting Local or
        /// Unspecified values.
        /// </summary>
        public List<string> LoadEvents(DateTime loadFrom) =>
            client.LoadEventsAsync(new MilestonePlayerExecutor.DateRequest
            {
                DateTime = Timestamp.FromDateTime(new DateTime(loadFrom.Ticks, DateTimeKind.Utc))
            }).ResponseAsync.Result.Items.ToList();


        /// <summary>
        /// Both bounds are re-tagged as UTC without conversion. The bounds are sent unchanged for
        /// the service to apply.
        /// </summary>
        public VideoArchiveIntervalDto[] GetArchiveIntervals(string cameraId, DateTime fromTime, DateTime toTime)
        {
            var response = client.GetArchiveIntervalsAsync(new MilestonePlayerExecutor.GetArchiveIntervalsRequest
            {
                CameraId = cameraId,
                FromTime = Timestamp.FromDateTime(new DateTime(fromTime.Ticks, DateTimeKind.Utc)),
                ToTime = Timestamp.FromDateTime(new DateTime(toTime.Ticks, DateTimeKind.Utc))
            }).ResponseAsync.Result.ArchiveIntervals;

            // Each protobuf interval becomes a DTO with UTC-kind DateTimes, and an empty interval
            // list gives an empty array.
            return response.Select(item => new VideoArchiveIntervalDto
            {
                BeginUTC = item.BeginUtc.ToDateTime(),
                EndUTC = item.EndUtc.ToDateTime()
            }).ToArray();
        }

        /// <summary>
        /// The pan, tilt and zoom shorts are sent unchanged.
        /// </summary>
        public void PtzMove(string cameraID, short pan, short tilt, short zoom)
        {
            client.PtzMoveAsync(new MilestonePlayerExecutor.PtzMoveRequest
            {
                CameraId = cameraID,
                Pan = pan,
                Tilt = tilt,
                Zoom = zoom
            }).GetAwaiter().GetResult();

        }


        /// <summary>
        /// The returned tuple is the control handle first and the window handle second.
        /// </summary>
        public (nint, nint) CreateVideoControl(Uri uri, string login, string password, string authType)
        {
            var response = client.CreateVideoControlAsync(new MilestonePlayerExecutor.CreateVideoControlRequest
            {
                Uri = uri.ToString(),
                Login = login,
                Password = password,
                AuthType = authType
            }).ResponseAsync.Result;

            // The handles arrive as decimal strings and are parsed as Int32, so "132456" becomes
            // handle 0x20568. A non-numeric string, or a value outside the Int32 range, makes
            // int.Parse throw.
            return (new IntPtr(int.Parse(response.ConrolHandle)), new IntPtr(int.Parse(response.WindowHandle)));
        }


        /// <summary>
        /// liveVideo selects live or archive playback for the given camera in the one control the
        /// service manages.
        /// </summary>
        public void SetVideoControlSource(string cameraId, bool liveVideo) =>
            client.SetVideoControlSourceAsync(new MilestonePlayerExecutor.SetVideoControlSourceRequest
            {
                CameraId = cameraId,
                LiveVideo = liveVideo
            }).GetAwaiter().GetResult();

        public void ArchivePause() =>
            client.ArchivePauseAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        /// <summary>
        /// The speed is passed as a float without checks.
        /// </summary>
        public void ArchivePlay(float speed) =>
            client.ArchivePlayAsync(new MilestonePlayerExecutor.SetSpeedRequest()
            {
                Speed = speed
            }).GetAwaiter().GetResult();

        /// <summary>
        /// The position is re-tagged as UTC by ticks, the same way as the other outgoing dates.
        /// </summary>
        public void ArchiveGoTo(DateTime dateTime) =>
            client.ArchiveGoToAsync(new MilestonePlayerExecutor.DateRequest
            {
                DateTime = Timestamp.FromDateTime(new DateTime(dateTime.Ticks, DateTimeKind.Utc))
            }).GetAwaiter().GetResult();

        public void ArchivePreviousFrame() =>
            client.ArchivePreviousFrameAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        public void ArchiveNextFrame() =>
            client.ArchiveNextFrameAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        /// <summary>
        /// ToDateTime on the reply's Timestamp yields a UTC-kind DateTime.
        /// </summary>
        public DateTime GetCurrentTimestamp()
          => client.GetCurrentTimestampAsync(new MilestonePlayerExecutor.EmptyRequest()).ResponseAsync.Result.DateTime.ToDateTime();

        public void TurnOnVisualPtzManagement() =>
            client.TurnOnVisualPtzManagementAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        public void TurnOffVisualPtzManagement() =>
            client.TurnOffVisualPtzManagementAsync(new MilestonePlayerExecutor.EmptyRequest()).GetAwaiter().GetResult();

        /// <summary>
        /// Overrides the base probe with a bare round trip.
        /// </summary>
        public override bool EmptyConnect()
        {
            try
            {
                // The deadline is five seconds from now, so an unreachable service fails the call
                // instead of blocking the caller indefinitely.
                client.EmptyConnectAsync(new MilestonePlayerExecutor.EmptyRequest(),
                    deadline: DateTime.UtcNow.AddSeconds(5))
                    .GetAwaiter().GetResult();

                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
