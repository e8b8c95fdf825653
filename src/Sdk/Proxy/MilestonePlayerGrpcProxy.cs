/*
 * Implements IMileStone by forwarding each call to a MilestonePlayerGrpcClient that talks to a
 * MilestonePlayerExecutor program. CreateClient runs the executor through
 * GrpcClientBase.TryRunClientInJob and keeps both the job and the client. Every forwarding method
 * wraps the client call in try/catch and hands the exception, along with this proxy, to
 * GrpcProxyErrorHandler. It then returns a fallback (null, false, (null, null), a pair of
 * IntPtr.Zero, or DateTime.MinValue) instead of throwing, so callers must check for these values.
 * RecreateClient and Dispose release the client before the job.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using TallaRen.MilestonePlugin.Sdk.Proxy.grpc;
using TallaRen.Timex.Common.Jobs;
using TallaRen.Timex.Common.Others.GrpcHelp;
using TallaRen.Timex.Messaging.Contracts.VideoArchive;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.TimexSharedStandard.Log;
using MilestonePlugin;
using JetBrains.Annotations;

namespace TallaRen.MilestonePlugin.Sdk.Proxy
{
    internal sealed class MilestonePlayerGrpcProxy : IMileStone, IGrpcProxy
    {
        /// <summary>
        /// The executor is started with this address, and the client is given the same address, so
        /// both sides meet on the local machine.
        /// </summary>
        private const string DefaultIP = "localhost";

        private static readonly TimexLogger TimexLogger = TimexLog.ForContext(typeof(MilestonePlayerGrpcProxy));

        /// <summary>
        /// Supplied by the caller and passed to TryRunClientInJob on every client creation,
        /// including recreations.
        /// </summary>
        private readonly ICanceler canceler;

        /// <summary>
        /// The full executable path used in the command line. CreateClient passes only the
        /// containing folder, so both must name the same MilestonePlayerExecutor directory.
        /// </summary>
        private readonly string servicePath = Path.Combine(Application.StartupPath, "MilestonePlayerExecutor", "MilestonePlayerExecutor.exe");

        /// <summary>
        /// The client and the job are created together and released together. Either one can be
        /// null after ReleaseClient.
        /// </summary>
        private MilestonePlayerGrpcClient sdkClient;

        private Job sdkServiceJob;

        /// <summary>
        /// Building the proxy creates the client and job at once, so construction already depends
        /// on the executor being present under the startup folder.
        /// </summary>
        public MilestonePlayerGrpcProxy([NotNull] ICanceler canceler)
        {
            this.canceler = canceler;
            CreateClient();
        }

        /// <summary>
        /// Part of IGrpcProxy. It tears down the client and job and runs the executor again with a
        /// fresh client.
        /// </summary>
        public void RecreateClient()
        {
            ReleaseClient();
            CreateClient();
        }

        public void Dispose()
        {
            ReleaseClient();
        }

        /// <summary>
        /// Only forwards the settings to the client. Errors go to the handler, so a failed
        /// initialize does not reach the caller as an exception.
        /// </summary>
        public void Initialize(Uri pUri, string pLogin, string password, string authType)
        {
            try
            {
                sdkClient.Initialize(pUri, pLogin, password, authType);
            }
            catch (Exception e)
            {
                // The proxy passes itself as IGrpcProxy, which exposes RecreateClient, so the
                // handler has access to this instance when dealing with the failure.
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void Connect()
        {
            try
            {
                sdkClient.Connect();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public List<string> GetCameraItemsWithStatus()
        {
            try
            {
                return sdkClient.GetCameraItemsWithStatus();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                // A null return marks a failed call, and it cannot be told apart from a null the
                // client itself might return.
                return null;
            }
        }

        public List<string> GetRecordingServers()
        {
            try
            {
                return sdkClient.GetRecordingServers();
            }
            catch (Exception ex)
            {
                GrpcProxyErrorHandler.HandleException(ex, this);
                return null;
            }
        }

        public (string version, string serverName) GetServerInfo()
        {
            try
            {
                return sdkClient.GetServerInfo();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                // Both tuple elements are null on failure.
                return (null, null);
            }
        }

        public void LoadElements()
        {
            try
            {
                sdkClient.LoadElements();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public bool IsEventServerConnect()
        {
            try
            {
                return sdkClient.IsEventServerConnect();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                // On failure this returns false, the same answer as a server that reports no
                // connection.
                return false;
            }
        }

        public void StartRecord(string cameraId)
        {
            try
            {
                sdkClient.StartRecord(cameraId);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void StopRecord(string cameraId)
        {
            try
            {
                sdkClient.StopRecord(cameraId);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }


        public void SendDataToServer(string eventName, string eventType, string eventMessage, string cameraID)
        {
            try
            {
                sdkClient.SendDataToServer(eventName, eventType, eventMessage, cameraID);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void SendAlarmToServer(string alarmName, string alarmType, string alarmMessage, ushort state, string stateName, string description,
                                      string cameraID)
        {
            try
            {
                sdkClient.SendAlarmToServer(alarmName, alarmType, alarmMessage, state, stateName, description, cameraID);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public List<string> LoadAlarms(DateTime loadFrom)
        {
            try
            {
                return sdkClient.LoadAlarms(loadFrom);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                return null;
            }
        }

        public List<string> LoadEvents(DateTime loadFrom)
        {
            try
            {
                return sdkClient.LoadEvents(loadFrom);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                return null;
            }
        }

        public VideoArchiveIntervalDto[] GetArchiveIntervals(string cameraId, DateTime fromTime, DateTime toTime)
        {
            try
            {
                return sdkClient.GetArchiveIntervals(cameraId, fromTime, toTime);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                return null;
            }
        }

        public void PtzMove(string cameraID, short pan, short tilt, short zoom)
        {
            try
            {
                sdkClient.PtzMove(cameraID, pan, tilt, zoom);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public (IntPtr, IntPtr) CreateVideoControl(Uri uri, string login, string password, string authType)
        {
            try
            {
                return sdkClient.CreateVideoControl(uri, login, password, authType);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                // Two zero pointers mean the control could not be created, and callers must not
                // use them as handles.
                return (IntPtr.Zero, IntPtr.Zero);
            }
        }

        public void SetVideoControlSource(string cameraId, bool liveVideo)
        {
            try
            {
                sdkClient.SetVideoControlSource(cameraId, liveVideo);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void ArchivePause()
        {
            try
            {
                sdkClient.ArchivePause();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void ArchivePlay(float speed)
        {
            try
            {
                sdkClient.ArchivePlay(speed);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void ArchiveGoTo(DateTime dateTime)
        {
            try
            {
                sdkClient.ArchiveGoTo(dateTime);
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void ArchivePreviousFrame()
        {
            try
            {
                sdkClient.ArchivePreviousFrame();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void ArchiveNextFrame()
        {
            try
            {
                sdkClient.ArchiveNextFrame();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public DateTime GetCurrentTimestamp()
        {
            try
            {
                return sdkClient.GetCurrentTimestamp();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
                // DateTime.MinValue stands for "no timestamp" after a failed call.
                return DateTime.MinValue;
            }
        }

        public void TurnOnVisualPtzManagement()
        {
            try
            {
                sdkClient.TurnOnVisualPtzManagement();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        public void TurnOffVisualPtzManagement()
        {
            try
            {
                sdkClient.TurnOffVisualPtzManagement();
            }
            catch (Exception e)
            {
                GrpcProxyErrorHandler.HandleException(e, this);
            }
        }

        /// <summary>
        /// TryRunClientInJob gets the executor folder, the GetCmd builder, the address and the
        /// canceler. It returns a tuple: Item1 is the job and Item2 is the connected client.
        /// </summary>
        private void CreateClient()
        {
            var clientJob = GrpcClientBase.TryRunClientInJob<MilestonePlayerGrpcClient>(Path.Combine(Application.StartupPath, "MilestonePlayerExecutor"),
                                                                                        GetCmd, DefaultIP, canceler);
            sdkServiceJob = clientJob.Item1;
            sdkClient     = clientJob.Item2;
        }

        /// <summary>
        /// Builds the command line from the port chosen by TryRunClientInJob. For example, port
        /// 50051 gives "&lt;startup&gt;\MilestonePlayerExecutor\MilestonePlayerExecutor.exe
        /// --ip=localhost --port=50051".
        /// </summary>
        private string GetCmd(ushort port)
            => $"{servicePath} --ip={DefaultIP} --port={port}";

        /// <summary>
        /// The client is disposed before the job is closed and disposed. The fields are cleared
        /// only when every step succeeds; if one step throws, the rest are skipped and the old
        /// references stay until CreateClient overwrites them.
        /// </summary>
        private void ReleaseClient()
        {
            try
            {
                sdkClient?.Dispose();
                sdkServiceJob?.Close();
                sdkServiceJob?.Dispose();

                sdkClient     = null;
                sdkServiceJob = null;
            }
            catch (Exception e)
            {
                // Errors while releasing are only logged and never rethrown, so Dispose and
                // RecreateClient do not fail because of teardown.
                TimexLogger.Error(e);
            }
        }
    }
}
