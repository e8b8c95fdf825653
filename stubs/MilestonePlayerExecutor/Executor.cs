// Stand-in for the helper's gRPC service: each call does its work on the site file's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Newtonsoft.Json;

namespace MilestonePlayerExecutor
{
    internal sealed class Executor : MilestonePlayerExecutorService.MilestonePlayerExecutorServiceBase
    {
        private static readonly Task<EmptyRequest> Done = Task.FromResult(new EmptyRequest());

        private readonly SiteFile site;

        /// <summary>A control of the UI thread, whose message loop the video window lives on.</summary>
        private readonly Control ui;

        private bool initialized;

        private VideoWindow video;

        public Executor(SiteFile site, Control ui)
        {
            this.site = site;
            this.ui = ui;
        }

        public override Task<EmptyRequest> EmptyConnect(EmptyRequest request, ServerCallContext context) => Done;

        /// <summary>Logs in: the address must be the site's, and the user's password must match.</summary>
        public override Task<EmptyRequest> Initialize(InitializeRequest request, ServerCallContext context)
        {
            initialized = false;
            LogIn(request.Uri, request.Login, request.Password);
            initialized = true;
            return Done;
        }

        public override Task<EmptyRequest> Connect(EmptyRequest request, ServerCallContext context)
        {
            if (!initialized)
            {
                throw new RpcException(new Status(StatusCode.FailedPrecondition, "Connect before a successful Initialize"));
            }

            return Done;
        }

        public override Task<EmptyRequest> LoadElements(EmptyRequest request, ServerCallContext context)
        {
            site.Use(s => s);
            return Done;
        }

        public override Task<ItemsReply> GetCameraItemsWithStatus(EmptyRequest request, ServerCallContext context) =>
            Items(s => s.Cameras.Select(c => new
            {
                CameraItem = new { FQID = new { ObjectId = c.Id }, c.Name, c.Properties },
                CameraStatus = new { c.Enabled, c.Started, c.Error, c.ErrorNoConnection, c.Recording }
            }));

        public override Task<ItemsReply> GetRecordingServers(EmptyRequest request, ServerCallContext context) =>
            Items(s => s.RecordingServers.Select(r => new
            {
                RecordingServerItem = new { FQID = new { ObjectId = r.Id }, r.Name },
                IsConnected = r.Connected
            }));

        public override Task<ServerInfoReply> GetServerInfo(EmptyRequest request, ServerCallContext context) =>
            Task.FromResult(site.Use(s => new ServerInfoReply { ProductLicense = s.License, ProductVersion = s.Version }));

        public override Task<BoolReply> IsEventServerConnect(EmptyRequest request, ServerCallContext context) =>
            Task.FromResult(site.Use(s => new BoolReply { Bool = s.EventServerConnected }));

        /// <summary>Sets the Recording flag and opens a recorded interval.</summary>
        public override Task<EmptyRequest> StartRecord(CameraIdReqest request, ServerCallContext context) =>
            Change(request.CameraId, camera =>
            {
                if (!camera.Recording)
                {
                    camera.Recording = true;
                    camera.Intervals.Add(new Interval { Begin = DateTime.UtcNow });
                }
            });

        /// <summary>Clears the Recording flag and closes the open interval.</summary>
        public override Task<EmptyRequest> StopRecord(CameraIdReqest request, ServerCallContext context) =>
            Change(request.CameraId, camera =>
            {
                camera.Recording = false;
                camera.Intervals.Where(interval => interval.End == null).ToList().ForEach(interval => interval.End = DateTime.UtcNow);
            });

        public override Task<ArchiveIntervalsReply> GetArchiveIntervals(GetArchiveIntervalsRequest request, ServerCallContext context)
        {
            DateTime from = request.FromTime.ToDateTime(), to = request.ToTime.ToDateTime(), now = DateTime.UtcNow;
            var reply = new ArchiveIntervalsReply();
            reply.ArchiveIntervals.AddRange(site.Use(s => FindCamera(s, request.CameraId).Intervals
                .Where(interval => interval.Begin <= to && (interval.End ?? now) >= from)
                .Select(interval => new ArchiveInterval
                {
                    BeginUtc = Timestamp.FromDateTime(interval.Begin),
                    EndUtc = Timestamp.FromDateTime(interval.End ?? now)
                })
                .ToList()));
            return Task.FromResult(reply);
        }

        public override Task<EmptyRequest> PtzMove(PtzMoveRequest request, ServerCallContext context) =>
            Change(request.CameraId, camera =>
            {
                camera.Pan += request.Pan;
                camera.Tilt += request.Tilt;
                camera.Zoom += request.Zoom;
            });

        public override Task<EmptyRequest> SendDataToServer(SendDataToServerRequest request, ServerCallContext context) =>
            Store(request.CameraId, s => s.Events, new SiteEvent
            {
                Name = request.EventName,
                Type = request.EventType,
                Message = request.EventMessage
            });

        public override Task<EmptyRequest> SendAlarmToServer(SendAlarmToServerRequest request, ServerCallContext context) =>
            Store(request.CameraId, s => s.Alarms, new SiteEvent
            {
                Name = request.AlarmName,
                Type = request.AlarmType,
                Message = request.AlarmMessage,
                State = (int)request.State,
                StateName = request.StateName,
                Description = request.Description
            });

        public override Task<ItemsReply> LoadEvents(DateRequest request, ServerCallContext context) =>
            Items(s => s.Events.Where(e => e.Timestamp >= request.DateTime.ToDateTime()));

        public override Task<ItemsReply> LoadAlarms(DateRequest request, ServerCallContext context) =>
            Items(s => s.Alarms.Where(e => e.Timestamp >= request.DateTime.ToDateTime()));

        /// <summary>Logs in as Initialize does, then makes the video window on the UI thread; both handles are its window's.</summary>
        public override Task<CreateVideoControlReply> CreateVideoControl(CreateVideoControlRequest request, ServerCallContext context)
        {
            LogIn(request.Uri, request.Login, request.Password);
            string handle = (string)ui.Invoke(new Func<string>(() =>
            {
                video = new VideoWindow(site);
                return video.Handle.ToString();
            }));
            return Task.FromResult(new CreateVideoControlReply { ConrolHandle = handle, WindowHandle = handle });
        }

        public override Task<EmptyRequest> SetVideoControlSource(SetVideoControlSourceRequest request, ServerCallContext context)
        {
            site.Use(s => FindCamera(s, request.CameraId));
            return Video(window => window.SetSource(request.CameraId, request.LiveVideo));
        }

        public override Task<EmptyRequest> ArchiveGoTo(DateRequest request, ServerCallContext context) =>
            Video(window => window.GoTo(request.DateTime.ToDateTime()));

        public override Task<EmptyRequest> ArchivePlay(SetSpeedRequest request, ServerCallContext context) =>
            Video(window => window.Play(request.Speed));

        public override Task<EmptyRequest> ArchivePause(EmptyRequest request, ServerCallContext context) =>
            Video(window => window.Pause());

        public override Task<EmptyRequest> ArchiveNextFrame(EmptyRequest request, ServerCallContext context) =>
            Video(window => window.Step(1));

        public override Task<EmptyRequest> ArchivePreviousFrame(EmptyRequest request, ServerCallContext context) =>
            Video(window => window.Step(-1));

        public override Task<DateRequest> GetCurrentTimestamp(EmptyRequest request, ServerCallContext context) =>
            Task.FromResult(new DateRequest { DateTime = Timestamp.FromDateTime(Window.Position) });

        public override Task<EmptyRequest> TurnOnVisualPtzManagement(EmptyRequest request, ServerCallContext context) =>
            Video(window => window.VisualPtz = true);

        public override Task<EmptyRequest> TurnOffVisualPtzManagement(EmptyRequest request, ServerCallContext context) =>
            Video(window => window.VisualPtz = false);

        /// <summary>Refuses the login as Unauthenticated unless the address is the site's and the user's password matches.</summary>
        private void LogIn(string uri, string login, string password)
        {
            if (!site.Use(s => new Uri(s.Address) == new Uri(uri) && s.Users.TryGetValue(login, out string stored) && stored == password))
            {
                throw new RpcException(new Status(StatusCode.Unauthenticated, $"Login to {uri} as {login} refused"));
            }
        }

        private VideoWindow Window =>
            video ?? throw new RpcException(new Status(StatusCode.FailedPrecondition, "No video control was created"));

        private Task<EmptyRequest> Video(Action<VideoWindow> work)
        {
            work(Window);
            return Done;
        }

        private static Camera FindCamera(Site s, string cameraId) =>
            s.Cameras.FirstOrDefault(camera => camera.Id.ToString() == cameraId)
            ?? throw new RpcException(new Status(StatusCode.NotFound, $"No camera {cameraId}"));

        private Task<ItemsReply> Items(Func<Site, IEnumerable<object>> select)
        {
            var reply = new ItemsReply();
            reply.Items.AddRange(site.Use(s => select(s).Select(item => JsonConvert.SerializeObject(item, SiteFile.Json)).ToList()));
            return Task.FromResult(reply);
        }

        private Task<EmptyRequest> Change(string cameraId, Action<Camera> change)
        {
            site.Use(s =>
            {
                change(FindCamera(s, cameraId));
                return s;
            }, true);
            return Done;
        }

        /// <summary>Stores an event or alarm from the camera, timestamped now.</summary>
        private Task<EmptyRequest> Store(string cameraId, Func<Site, List<SiteEvent>> list, SiteEvent item)
        {
            site.Use(s =>
            {
                Camera camera = FindCamera(s, cameraId);
                item.Id = Guid.NewGuid();
                item.SourceId = camera.Id;
                item.SourceName = camera.Name;
                item.Timestamp = DateTime.UtcNow;
                list(s).Add(item);
                return s;
            }, true);
            return Done;
        }
    }
}
