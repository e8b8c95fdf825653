// Stand-in for the host's helper-process support: a job that owns a child process, and the base
// of gRPC clients that start their server in such a job.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using Grpc.Core;
using TallaRen.Timex.Common.Jobs;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.TimexSharedStandard.Log;

namespace TallaRen.Timex.Common.Jobs
{
    /// <summary>Owns a started process: Close, Dispose and the end of the host process end it.</summary>
    public sealed class Job : IDisposable
    {
        private readonly Process process;

        public Job(Process process)
        {
            this.process = process;
            AppDomain.CurrentDomain.ProcessExit += OnHostExit;
        }

        public void Close()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
                // The process has already gone.
            }
        }

        public void Dispose()
        {
            Close();
            AppDomain.CurrentDomain.ProcessExit -= OnHostExit;
            process.Dispose();
        }

        private void OnHostExit(object sender, EventArgs e) => Close();
    }
}

namespace TallaRen.Timex.Common.Others.GrpcHelp
{
    public interface IGrpcProxy
    {
        void RecreateClient();
    }

    public static class GrpcProxyErrorHandler
    {
        private static readonly TimexLogger TimexLogger = TimexLog.ForContext(typeof(GrpcProxyErrorHandler));

        /// <summary>
        /// Logs the error. When the helper can't be reached, the proxy gets a new client and the
        /// caller goes on with its fallback; an error the helper reports is thrown again.
        /// </summary>
        public static void HandleException(Exception exception, IGrpcProxy proxy)
        {
            TimexLogger.Error(exception);
            Exception error = exception is AggregateException aggregate ? aggregate.GetBaseException() : exception;
            if (error is RpcException rpc && (rpc.StatusCode == StatusCode.Unavailable || rpc.StatusCode == StatusCode.DeadlineExceeded))
            {
                proxy.RecreateClient();
                return;
            }

            ExceptionDispatchInfo.Capture(error).Throw();
        }
    }

    /// <summary>A gRPC client on a channel to "ip:port".</summary>
    public abstract class GrpcClientBase : IDisposable
    {
        private const int Starts = 3;

        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(60);

        protected GrpcClientBase(string connectionSettings) =>
            Channel = new Channel(connectionSettings, ChannelCredentials.Insecure);

        protected Channel Channel { get; }

        /// <summary>True when the server answers.</summary>
        public abstract bool EmptyConnect();

        public void Dispose() => Channel.ShutdownAsync().Wait();

        /// <summary>
        /// Starts the command line that getCmd makes for a free port, in workingDirectory, and
        /// returns its job with a client once the server answers. Another socket may take the
        /// port before the program binds it: a program that ends without answering is started
        /// again on another port, up to Starts times.
        /// </summary>
        public static (Job, T) TryRunClientInJob<T>(string workingDirectory, Func<ushort, string> getCmd, string ip, ICanceler canceler)
            where T : GrpcClientBase
        {
            (Job, T) started = default;
            for (int start = 1; started.Item2 == null; start++)
            {
                started = RunClientInJob<T>(workingDirectory, getCmd, ip, canceler, start == Starts);
            }

            return started;
        }

        /// <summary>One start; (null, null) when the program ended without answering and it is not the last start.</summary>
        private static (Job, T) RunClientInJob<T>(string workingDirectory, Func<ushort, string> getCmd, string ip, ICanceler canceler, bool last)
            where T : GrpcClientBase
        {
            ushort port = GetFreePort();
            string command = getCmd(port);
            // The program's path may hold spaces; its arguments start at the first " --".
            int split = command.IndexOf(" --", StringComparison.Ordinal);
            var startInfo = new ProcessStartInfo(split < 0 ? command : command.Substring(0, split), split < 0 ? string.Empty : command.Substring(split + 1))
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false
            };
            Process process = Process.Start(startInfo);
            var job = new Job(process);
            var client = (T)Activator.CreateInstance(typeof(T), $"{ip}:{port}");
            Stopwatch watch = Stopwatch.StartNew();
            while (!client.EmptyConnect())
            {
                bool ended = process.HasExited;
                if (ended || canceler.Token.IsCancellationRequested || watch.Elapsed > StartTimeout)
                {
                    client.Dispose();
                    job.Dispose();
                    if (ended && !last && !canceler.Token.IsCancellationRequested)
                    {
                        return (null, null);
                    }

                    throw new TimeoutException($"No answer from {command}");
                }

                Thread.Sleep(100);
            }

            return (job, client);
        }

        private static ushort GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
