// Stand-in for the video system behind the helper: its state is one JSON site file, which every
// helper process reads for each call and writes back when the call changes it.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace MilestonePlayerExecutor
{
    internal sealed class Site
    {
        public string Address { get; set; }
        public Dictionary<string, string> Users { get; set; } = new Dictionary<string, string>();
        public string License { get; set; }
        public string Version { get; set; }
        public bool EventServerConnected { get; set; }
        public List<RecordingServer> RecordingServers { get; set; } = new List<RecordingServer>();
        public List<Camera> Cameras { get; set; } = new List<Camera>();
        public List<SiteEvent> Events { get; set; } = new List<SiteEvent>();
        public List<SiteEvent> Alarms { get; set; } = new List<SiteEvent>();
    }

    internal sealed class RecordingServer
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool Connected { get; set; }
    }

    internal sealed class Camera
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid RecordingServer { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
        public bool Enabled { get; set; }
        public bool Started { get; set; }
        public bool Error { get; set; }
        public bool ErrorNoConnection { get; set; }
        public bool Recording { get; set; }
        public List<Interval> Intervals { get; set; } = new List<Interval>();
        public int Pan { get; set; }
        public int Tilt { get; set; }
        public int Zoom { get; set; }
    }

    /// <summary>A recorded interval; an open one (no End) is still being recorded.</summary>
    internal sealed class Interval
    {
        public DateTime Begin { get; set; }
        public DateTime? End { get; set; }
    }

    /// <summary>An event or an alarm; its JSON is what the plug-in reads as an EventLine.</summary>
    internal sealed class SiteEvent
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
        public Guid SourceId { get; set; }
        public string SourceName { get; set; }
        public DateTime Timestamp { get; set; }
        public int? State { get; set; }
        public string StateName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The site file, used by one call at a time across all helper processes.</summary>
    internal sealed class SiteFile
    {
        public static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            DateTimeZoneHandling = DateTimeZoneHandling.Utc,
            NullValueHandling = NullValueHandling.Ignore,
            Formatting = Formatting.Indented
        };

        private readonly object gate = new object();
        private readonly string path;

        public SiteFile(string path) => this.path = path;

        /// <summary>Runs work on the current state; when save is set, the state is written back.</summary>
        public T Use<T>(Func<Site, T> work, bool save = false)
        {
            lock (gate)
            using (FileStream lockFile = Lock())
            {
                Site site = JsonConvert.DeserializeObject<Site>(File.ReadAllText(path), Json);
                T result = work(site);
                if (save)
                {
                    // Replaced in one step, so a reader never sees half a file.
                    File.WriteAllText(path + ".new", JsonConvert.SerializeObject(site, Json));
                    File.Replace(path + ".new", path, null);
                }

                return result;
            }
        }

        /// <summary>A record lock on a file beside the site: the system frees it when its process ends.</summary>
        private FileStream Lock()
        {
            var stream = new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            while (true)
            {
                try
                {
                    stream.Lock(0, 1);
                    return stream;
                }
                catch (IOException)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
        }
    }
}
