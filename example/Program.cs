// The start: a short example of the host's part. It loads the plug-in through MEF, keeps its
// element tree, and runs each command read from standard input on its WinForms UI thread,
// printing the result (the commands: README.md).
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TallaRen.Timex.Common.Commands;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;

namespace MilestonePlugin.Example
{
    internal static class Program
    {
        /// <summary>
        /// WinForms controls and the pages the plug-in returns need a single-threaded apartment on
        /// the thread that runs the message loop.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Installed before any control exists, so work posted through
            // SynchronizationContext.Current on this thread comes back to this UI thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The hidden control exists only to receive Invoke calls from the reader thread.
            var ui = new Control();
            // Its handle is created here, so it belongs to the thread that later runs
            // Application.Run. Without this call, the reader's first Invoke would throw, because
            // the control would have no handle.
            ui.CreateControl();
            // The plug-in is loaded and its root is filled before the first line is read.
            var host = new Host();
            // The reader thread is a background thread, so it does not keep the process alive once
            // the message loop ends.
            new Thread(() =>
            {
                string line;
                do
                {
                    // End of input gives null, which is treated as quit, so closing standard input
                    // shuts the host down the same way.
                    line = Console.ReadLine() ?? "quit";
                    // Invoke blocks the reader until the command has run on the UI thread.
                    // Commands therefore run one at a time, in input order, and each result is
                    // printed before the next line is read.
                    ui.Invoke(new Action(() => host.Run(line)));
                }
                while (line.Trim() != "quit");
            }) { IsBackground = true }.Start();
            // The message loop runs on this thread until the quit command calls
            // Application.ExitThread.
            Application.Run();
        }
    }

    /// <summary>The host's part: the plug-in, its element tree, the open window, and the operator it acts for.</summary>
    internal sealed class Host : ILifetimeInfo
    {
        /// <summary>
        /// The one IPlugin export found in the plug-in assembly; it is disposed by quit.
        /// </summary>
        private readonly IPlugin plugin;
        /// <summary>
        /// Keys are the page and the camera's element id, such as "alarm" plus a space plus the id.
        /// Values are the JSON the alarm or data page returned when it was closed, held only in
        /// memory.
        /// </summary>
        private readonly Dictionary<string, string> actionSettings = new Dictionary<string, string>();
        /// <summary>
        /// The tree last passed to FillElements; Rebuild replaces it after read and reconfigure.
        /// </summary>
        private ElementContainer root;
        /// <summary>
        /// At most one window is open at a time: Show closes the previous one, and Close sets this
        /// back to null.
        /// </summary>
        private Form window;
        /// <summary>Where the open settings page's settings go when it closes.</summary>
        private Action<string> store;

        public Host()
        {
            // Only the program's base directory is searched, and only for that one assembly file
            // name.
            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "TallaRen.MilestonePlugin.dll");
            // Single throws unless exactly one IPlugin export is found, so a missing or doubled
            // plug-in stops startup.
            Lazy<IPlugin, IDictionary<string, object>> export = new CompositionContainer(catalog).GetExports<IPlugin, IDictionary<string, object>>().Single();
            plugin = export.Value;
            // The metadata must hold a string under "Id"; the same value becomes the root
            // element's id two lines below.
            plugin.Initialize((string)export.Metadata["Id"]);
            // UTC is given here to match Time and Format, which read and print every time as UTC.
            plugin.SetTimeZone(TimeZoneInfo.Utc);
            // Before any read, the root's settings are an empty JSON object and it has no
            // children.
            root = new ElementContainer(EType.Root, (string)export.Metadata["Id"], (string)export.Metadata["Name"], "{}");
            plugin.SetCacheProvider(root, null, CancellationToken.None);
            // Because this first tree has no children, Find fails for every camera or server until
            // read or reconfigure builds the tree.
            plugin.FillElements(null, root);
        }

        /// <summary>
        /// The operator reported to the plug-in is the signed-in Windows user.
        /// </summary>
        public string OperatorName => Environment.UserName;

        public void Run(string line)
        {
            // The line is split at its first space only: "ptz Cam 1 10 -5 0" gives "ptz" and "Cam
            // 1 10 -5 0".
            string[] words = line.Trim().Split(new[] { ' ' }, 2);
            try
            {
                // A command that returns null prints "OK".
                Console.WriteLine(Execute(words[0], words.Length > 1 ? words[1].Trim() : string.Empty) ?? "OK");
            }
            catch (Exception error)
            {
                // Any error is printed and the loop goes on. GetBaseException reaches the
                // innermost cause, such as the plug-in's exception inside the AggregateException
                // that Wait throws.
                Console.WriteLine(error.GetBaseException().Message);
            }
        }

        private string Execute(string command, string rest)
        {
            // Splitting on single spaces keeps a camera name that holds spaces, and Head joins it
            // back together.
            string[] words = rest.Split(' ');
            // Head drops the last tail words and Tail counts from the end. For "Cam 1 10 -5 0",
            // Head(3) is "Cam 1", Tail(3) is "10" and Tail(1) is "0".
            string Head(int tail) => string.Join(" ", words.Take(words.Length - tail));
            string Tail(int index) => words[words.Length - index];
            // Everything from the first '{' is taken as JSON and the text before it as the camera.
            // With no brace, the whole rest names the camera and json is null.
            int brace = rest.IndexOf('{');
            string json = brace < 0 ? null : rest.Substring(brace);
            string camera = brace < 0 ? rest : rest.Substring(0, brace).Trim();
            switch (command)
            {
                case "settings":
                    // The rest of the line is passed on unchanged as the connection settings; the
                    // plug-in's own view of them is then printed.
                    Connect(rest);
                    return plugin.GetConnectionSettings();
                case "test":
                    // If the test fails, Wait throws an AggregateException, which Run unwraps
                    // before printing.
                    plugin.TestConnectionAsync(CancellationToken.None).Wait();
                    return "Connected";
                case "read":
                    // Reading updates only the root element; Rebuild then makes a container for
                    // each of its children.
                    plugin.ReadConfiguration(root, this);
                    return Rebuild();
                case "reconfigure":
                    ((IReconfigure)root.Element).Reconfigure(root, null, this);
                    return Rebuild();
                case "status":
                    ((IStatus)root.Element).UpdateStatus(root, root.SelfWithChildren().ToList(), new CancellationTokenCanceler(CancellationToken.None));
                    // A null Statuses is replaced by a new SystemStatusesManager so that Join
                    // always gets a sequence.
                    return Lines(root.SelfWithChildren().Select(item => $"{item.Name}: {string.Join(", ", item.Element.Statuses ?? new SystemStatusesManager())}"));
                case "events":
                    return Lines(((ICollectEvents)root.Element).GetEvents(root, Time(rest), TimeZoneInfo.Utc, this)
                        .Select(item => $"{Format(item.TimeUtc)} {item.Type} {item.Source?.Name}: {item.Description}"));
                case "record":
                    // Find matches a camera by name or by element id.
                    ElementContainer recorded = Find(EType.Camera, rest);
                    ((IRecord)recorded.Element).Record(recorded, this);
                    return null;
                case "stoprecord":
                    ElementContainer stopped = Find(EType.Camera, rest);
                    ((IRecord)stopped.Element).StopRecord(stopped, this);
                    return null;
                case "ptz":
                    // The last three words are pan, tilt and zoom as shorts; a value outside the
                    // short range throws OverflowException.
                    ElementContainer ptz = Find(EType.Camera, Head(3));
                    ((IPtz)ptz.Element).PtzMove(ptz, short.Parse(Tail(3)), short.Parse(Tail(2)), short.Parse(Tail(1)), this);
                    return null;
                case "intervals":
                    // Each time must be a single word with no spaces, for example an ISO 8601 form
                    // joined by a T, because Tail takes only one word.
                    ElementContainer archive = Find(EType.Camera, Head(2));
                    // If the plug-in returns null, the ?. gives null and Lines prints an empty
                    // line.
                    return Lines(((IPlayArchiveVideo)archive.Element).GetArchiveIntervals(archive, Time(Tail(2)), Time(Tail(1)), this)?
                        .Select(item => $"{Format(item.BeginUTC)} - {Format(item.EndUTC)}"));
                case "alarm":
                    // JSON on the command line takes precedence over what the alarm page stored.
                    // If neither exists, null is passed to SendAlarm.
                    ElementContainer alarm = Find(EType.Camera, camera);
                    ((ISendAlarm)alarm.Element).SendAlarm(alarm, json ?? Stored(command, alarm), this);
                    return null;
                case "data":
                    ElementContainer data = Find(EType.Camera, camera);
                    ((ISendData)data.Element).SendData(data, json ?? Stored(command, data), this);
                    return null;
                case "show":
                    // "show live Cam 1" gives the page "live" and the name "Cam 1".
                    return Show(words[0], string.Join(" ", words.Skip(1)));
                case "play":
                    // The speed is parsed with the invariant culture, so "1.5" works whatever the
                    // system culture is.
                    Player<ArchiveVideoControl>().SetSpeed(float.Parse(rest, CultureInfo.InvariantCulture));
                    return null;
                case "pause":
                    Player<ArchiveVideoControl>().Pause();
                    return null;
                case "next":
                    // A null frame time prints "none".
                    return Format(Player<ArchiveVideoControl>().GoToNextFrame());
                case "prev":
                    return Format(Player<ArchiveVideoControl>().GoToPreviousFrame());
                case "sync":
                    Player<ArchiveVideoControl>().SyncArchiveTime(Time(rest));
                    return null;
                case "ptzon":
                    // The constraint proves ArchiveVideoControl is a VideoControl, so the PTZ
                    // commands also find an archive player.
                    if (!Player<VideoControl>().HasVisualPtzManagement())
                    {
                        throw new InvalidOperationException("This camera has no visual PTZ management");
                    }

                    Player<VideoControl>().TurnOnVisualPtzManagement();
                    return null;
                case "ptzoff":
                    Player<VideoControl>().TurnOffVisualPtzManagement();
                    return null;
                case "close":
                    return Close();
                case "quit":
                    // The window is disposed before the plug-in whose controls it may hold.
                    window?.Dispose();
                    plugin.Dispose();
                    // ExitThread ends the message loop only after this call returns, so Run still
                    // prints "Bye".
                    Application.ExitThread();
                    return "Bye";
                default:
                    // Run prints this message like any other error.
                    throw new ArgumentException($"Unknown command: {command}");
            }
        }

        /// <summary>The cameras take the video pool of the new settings when the elements are filled again.</summary>
        private void Connect(string settings)
        {
            plugin.SetConnectionSettings(settings);
            // The current tree is filled again rather than replaced, so elements read earlier are
            // kept.
            plugin.FillElements(null, root);
        }

        /// <summary>After a read: a container for the DVR and each of its elements, holding the settings that element gives, then FillElements.</summary>
        private string Rebuild()
        {
            // The new root takes its settings from the element, which the preceding read or
            // reconfigure has updated.
            var tree = new ElementContainer(EType.Root, root.ElementId, root.Name, root.Element.GetSettings());
            // A root element that is not IComposite throws InvalidCastException here.
            foreach (IElement child in ((IComposite)root.Element).GetChildren())
            {
                // An ExternalElement child becomes a camera and every other child becomes a
                // recording server. Passing tree as the last argument adds the container under it.
                new ElementContainer(child.Type == EType.ExternalElement ? EType.Camera : EType.MilestoneRecordingServer, child.Id, child.Name, child.GetSettings(), tree);
            }

            // The new tree is filled before it replaces root, so if FillElements throws, the old
            // tree stays.
            plugin.FillElements(null, tree);
            root = tree;
            // Children are indented by two spaces below the root.
            return Lines(root.SelfWithChildren().Select(item => $"{(item == root ? "" : "  ")}{item.Type} {item.ElementId} {item.Name} {item.Settings}"));
        }

        private string Show(string page, string name)
        {
            // Closing the open window first stores and prints its settings exactly as the close
            // command would.
            if (window != null)
            {
                Console.WriteLine(Close() ?? "OK");
            }

            Control control;
            switch (page)
            {
                case "wizard":
                case "connection":
                    // Both pages save through Connect, so closing either one sets the connection
                    // and fills the tree again.
                    control = Page(plugin.GetConnectionSettingsControl(page == "wizard" ? EAppearanceType.Wizard : EAppearanceType.Settings), plugin.GetConnectionSettings(), Connect);
                    break;
                case "dvr":
                    control = Page(plugin.GetSettingsControl(root, EType.Root), root);
                    break;
                case "camera":
                case "server":
                    EType type = page == "camera" ? EType.Camera : EType.MilestoneRecordingServer;
                    ElementContainer element = Find(type, name);
                    control = Page(plugin.GetSettingsControl(element, type), element);
                    break;
                case "alarm":
                case "data":
                    ElementContainer camera = Find(EType.Camera, name);
                    // The page starts from what was stored earlier for this camera. On close, its
                    // settings are saved under the key that Stored and the alarm and data commands
                    // read.
                    control = Page(page == "alarm" ? ((ISendAlarm)camera.Element).GetSettingsSendAlarmControl() : ((ISendData)camera.Element).GetSettingsSendDataControl(),
                                   Stored(page, camera), settings => actionSettings[$"{page} {camera.ElementId}"] = settings);
                    break;
                case "live":
                    ElementContainer live = Find(EType.Camera, name);
                    // A player is not a SettingsControl, so Close stores nothing for it and
                    // disposes it with the window.
                    control = ((IPlayOnlineVideo)live.Element).GetOnlineVideoControl(live);
                    break;
                case "archive":
                    ElementContainer archive = Find(EType.Camera, name);
                    control = ((IPlayArchiveVideo)archive.Element).GetArchiveVideoControl(archive);
                    break;
                default:
                    throw new ArgumentException($"Unknown page: {page}");
            }

            control.Dock = DockStyle.Fill;
            window = new Form { Text = $"{page} {name}".Trim(), Width = 800, Height = 600 };
            window.Controls.Add(control);
            // Show returns at once, unlike ShowDialog, so further commands can act on the open
            // window.
            window.Show();
            return null;
        }

        /// <summary>
        /// Saving updates both the container's Settings and its element.
        /// </summary>
        private SettingsControl Page(SettingsControl page, ElementContainer container) =>
            Page(page, container.Settings, settings =>
            {
                container.Settings = settings;
                container.Element.SetSettings(settings);
            });

        private SettingsControl Page(SettingsControl page, string settings, Action<string> save)
        {
            // The page gets its settings before it is shown.
            page.SetSettings(settings);
            // Only the page shown last has a save action, which matches the single open window.
            store = save;
            return page;
        }

        /// <summary>Stores and prints a settings page's settings; the page stays the plug-in's, a player goes with the window.</summary>
        private string Close()
        {
            if (window == null)
            {
                // Run prints this message.
                throw new InvalidOperationException("No window is open");
            }

            string settings = null;
            // Show adds exactly one control, so it is the first one.
            if (window.Controls[0] is SettingsControl page)
            {
                settings = page.GetSettings();
                // This calls the save action set by the Page call that built this window.
                store(settings);
                // Disposing a form disposes the controls it holds, so the page is removed first to
                // keep it usable by the plug-in.
                window.Controls.Remove(page);
            }

            window.Dispose();
            window = null;
            // A player window returns null, so Run prints "OK".
            return settings;
        }

        /// <summary>What the camera's alarm or data page stored, as the host passes it to the action; null if nothing.</summary>
        private string Stored(string page, ElementContainer camera) =>
            actionSettings.TryGetValue($"{page} {camera.ElementId}", out string stored) ? stored : null;

        /// <summary>
        /// Throws if no window is open, if it holds no control of type T, or if it holds more than
        /// one.
        /// </summary>
        private T Player<T>() where T : VideoControl =>
            window?.Controls.OfType<T>().SingleOrDefault() ?? throw new InvalidOperationException("No player is open");

        /// <summary>
        /// The first child matching both the type and the name or id is returned; server lookups
        /// use the same message with "server".
        /// </summary>
        private ElementContainer Find(EType type, string name) =>
            root.Children.OfType<ElementContainer>().FirstOrDefault(item => item.Type == type && (item.Name == name || item.ElementId == name))
            ?? throw new ArgumentException($"No {(type == EType.Camera ? "camera" : "server")} is named {name}");

        /// <summary>
        /// Text without a zone is taken as UTC, text with an offset is converted to UTC, and the
        /// result's Kind is UTC.
        /// </summary>
        private static DateTime Time(string text) =>
            DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

        /// <summary>
        /// Times are printed to the millisecond; null prints "none".
        /// </summary>
        private static string Format(DateTime? time) =>
            time?.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) ?? "none";

        /// <summary>
        /// A null sequence gives an empty string.
        /// </summary>
        private static string Lines(IEnumerable<string> lines) =>
            string.Join(Environment.NewLine, lines ?? Enumerable.Empty<string>());
    }
}
