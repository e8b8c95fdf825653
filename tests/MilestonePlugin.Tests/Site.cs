using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using Xunit;

// The helper reads the site file that MILESTONE_SITE names, one per test: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MilestonePlugin.Tests
{
    /// <summary>
    /// The stand-in helper installed where the proxy looks, a copy of its site file for one test,
    /// and a plug-in connected to it as the host connects it.
    /// </summary>
    internal sealed class Site : IDisposable
    {
        public const string Connection = "{\"Ip\":\"localhost\",\"Login\":\"admin\",\"Password\":\"secret\"}";

        public static readonly ILifetimeInfo Operator = new Lifetime();

        private static readonly string HelperFolder = Path.Combine(Application.StartupPath, "MilestonePlayerExecutor");

        public readonly string SiteFile = Path.GetTempFileName();

        public readonly IPlugin Plugin = Host.Load();

        static Site()
        {
            string built = Path.Combine(Host.Folder, "MilestonePlayerExecutor");
            if (Path.GetFullPath(built).TrimEnd('/') != Path.GetFullPath(HelperFolder).TrimEnd('/'))
            {
                foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
                {
                    string target = HelperFolder + file.Substring(built.Length);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target, true);
                }
            }
        }

        public Site(string connection = Connection)
        {
            File.Copy(Path.Combine(HelperFolder, "site.json"), SiteFile, true);
            Environment.SetEnvironmentVariable("MILESTONE_SITE", SiteFile);
            Plugin.SetConnectionSettings(connection);
            Plugin.SetCacheProvider(null, null, CancellationToken.None);
        }

        /// <summary>The ids of the helper processes that this process (or the one given) has started and that still run.</summary>
        public static int[] Helpers(Process parent = null) =>
            Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(pid => pid.All(char.IsDigit)).Where(pid =>
            {
                try
                {
                    string stat = File.ReadAllText($"/proc/{pid}/stat");
                    return stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1] == (parent ?? Process.GetCurrentProcess()).Id.ToString()
                           && File.ReadAllText($"/proc/{pid}/cmdline").Contains("MilestonePlayerExecutor.exe");
                }
                catch (IOException)
                {
                    return false;
                }
            }).Select(int.Parse).ToArray();

        public JObject Read() => JObject.Parse(File.ReadAllText(SiteFile));

        public void Edit(Action<JObject> edit)
        {
            JObject site = Read();
            edit(site);
            File.WriteAllText(SiteFile, site.ToString());
        }

        /// <summary>The host's tree: the DVR read first, then a container for each of its children, then FillElements.</summary>
        public ElementContainer Tree()
        {
            ElementContainer first = Host.Fill(Plugin);
            Plugin.ReadConfiguration(first, Operator);
            var root = new ElementContainer(EType.Root, "dvr", "Milestone", first.Element.GetSettings());
            foreach (IElement child in ((IComposite)first.Element).GetChildren())
            {
                new ElementContainer(child.Type == EType.ExternalElement ? EType.Camera : EType.MilestoneRecordingServer, child.Id, child.Name, child.GetSettings(), root);
            }

            Plugin.FillElements(null, root);
            return root;
        }

        public void Dispose()
        {
            Plugin.Dispose();
            File.Delete(SiteFile);
            File.Delete(SiteFile + ".lock");
        }

        private sealed class Lifetime : ILifetimeInfo
        {
            public string OperatorName => "operator";
        }
    }
}
