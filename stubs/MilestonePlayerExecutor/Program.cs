// Stand-in for the helper process: serves MilestonePlayerExecutorService on --ip and --port over
// the site file beside it, or the one that the MILESTONE_SITE environment variable names. The main
// thread runs the message loop that the video windows live on.
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grpc.Core;

namespace MilestonePlayerExecutor
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var ui = new Control();
            ui.CreateControl();
            string sitePath = Environment.GetEnvironmentVariable("MILESTONE_SITE")
                              ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site.json");
            var server = new Server
            {
                Services = { MilestonePlayerExecutorService.BindService(new Executor(new SiteFile(sitePath), ui)) },
                Ports = { new ServerPort(Argument(args, "ip"), int.Parse(Argument(args, "port")), ServerCredentials.Insecure) }
            };
            server.Start();
            Application.Run();
        }

        private static string Argument(string[] args, string name) =>
            args.Select(arg => arg.Split(new[] { '=' }, 2)).Single(pair => pair[0] == "--" + name)[1];
    }
}
