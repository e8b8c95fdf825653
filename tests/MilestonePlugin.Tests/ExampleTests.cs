/*
 * Runs the example program on a temporary copy of the site file, passed in MILESTONE_SITE, and
 * drives it through redirected standard input and output with a fixed script of commands. Replies
 * are read asynchronously into a blocking collection. The local Say writes one command and takes a
 * given number of reply lines, so each command's line count must be known. The script tries a
 * refused login and then the right one, reads the tree, records, asks for statuses and events,
 * opens a settings page and an archive player, steps frames and quits.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace MilestonePlugin.Tests
{
    /// <summary>The start: the example host, run as a user runs it, with its commands on standard input.</summary>
    public class ExampleTests
    {
        private static readonly string Folder = Path.Combine(Host.Folder, "Example");

        [Fact]
        public void TheExampleRunsTheJobsFromItsCommandsAndGoesOnAfterAnError()
        {
            // GetTempFileName already creates an empty file, so the copy has to overwrite it.
            string siteFile = Path.GetTempFileName();
            File.Copy(Path.Combine(Folder, "MilestonePlayerExecutor", "site.json"), siteFile, true);
            var start = new ProcessStartInfo(Path.Combine(Folder, "MilestonePlugin.Example.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MILESTONE_SITE"] = siteFile;
            var output = new BlockingCollection<string>();
            using (Process example = Process.Start(start))
            {
                // The end of the stream arrives as null data and is queued as "(end)", so a reply
                // read after the example exits is still a comparable string.
                example.OutputDataReceived += (sender, e) => output.Add(e.Data ?? "(end)");
                example.BeginOutputReadLine();
                // Each reply line waits up to a minute and becomes "(timed out)" if none comes. A
                // line left untaken stays queued and would be read as the next command's reply.
                string[] Say(string command, int lines = 1)
                {
                    example.StandardInput.WriteLine(command);
                    return Enumerable.Range(0, lines).Select(_ => output.TryTake(out string line, TimeSpan.FromMinutes(1)) ? line : "(timed out)").ToArray();
                }

                // New settings after a refused login start the connection again; the old connection's helper ends.
                Assert.Contains("\"Password\":\"wrong\"", Say("settings " + Site.Connection.Replace("secret", "wrong")).Single());
                Assert.Contains("ConnectionException", Say("status").Single());
                Assert.Contains("\"Login\":\"admin\"", Say("settings " + Site.Connection).Single());
                // Six lines: the root, then each child indented by two spaces, so tree[3] is the
                // third camera, Loading dock.
                string[] tree = Say("read", 6);
                Assert.Single(Site.Helpers(example));
                Assert.Contains("\"ProductVersion\":\"23.1.0\"", tree[0]);
                string dock = "{\"CameraName\":\"Loading dock\",\"HasPTZ\":false,\"CameraID\":\"c4a3e5b0-0000-4000-8000-000000000003\"}";
                Assert.Equal("  Camera c4a3e5b0-0000-4000-8000-000000000003 Loading dock " + dock, tree[3]);
                Assert.Equal(new[] { "No camera is named Lobby", "OK" }, Say("record Lobby").Concat(Say("record Entrance")));
                Assert.Equal(new[] { "Milestone: Working", "Entrance: Recording", "Parking: Recording", "Loading dock: Error", "Recorder 1: Working", "Recorder 2: Active" },
                             Say("status", 6));
                // The 08:10 event on the root is before 08:15 and is left out, which leaves the
                // 08:20 alarm and the 08:30 event.
                Assert.Equal(new[] { "2026-01-10 08:20:00.000 AlarmOther Loading dock: Camera housing opened", "2026-01-10 08:30:00.000 EventOther Entrance: External Event Entrance" },
                             Say("events 2026-01-10T08:15:00Z", 2));

                // A settings page gets the tree's settings, and close gives back the page's.
                Assert.Equal(new[] { "OK", dock }, Say("show camera Loading dock").Concat(Say("close")));

                // Each of these two commands answers one line, which is taken but not checked.
                Say("show archive Entrance");
                Say("sync 2026-01-10T08:30:00Z");
                string next = Say("next").Single();
                Stopwatch watch = Stopwatch.StartNew();
                // next is asked again every 100 ms until its reply starts with the synced second
                // or a minute passes. A reply that never matches then fails in ParseExact or in
                // the prev check.
                while (!next.StartsWith("2026-01-10 08:30:00") && watch.Elapsed < TimeSpan.FromMinutes(1))
                {
                    Thread.Sleep(100);
                    next = Say("next").Single();
                }

                DateTime frame = DateTime.ParseExact(next, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                // prev must give the time 40 ms before the frame, so 08:30:00.000 gives
                // 08:29:59.960.
                Assert.Equal(frame.AddMilliseconds(-40).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture), Say("prev").Single());

                Assert.Equal("Bye", Say("quit").Single());
                Assert.True(example.WaitForExit(30000));
            }

            File.Delete(siteFile);
            // File.Delete does nothing when the lock file is absent.
            File.Delete(siteFile + ".lock");
        }
    }
}
