/*
 * Puts a lazily initialized wrapper around the Milestone player proxy (an IMileStone) and holds
 * the connection settings it needs. The constructor stores the settings and builds a
 * MilestonePlayerGrpcProxy. The session is not initialized there: the first call that goes through
 * CheckInit sends the stored settings to the proxy's Initialize and sets isInit. ReleaseSdk and
 * RecreateSdk clear isInit, so the next checked call initializes the new proxy. The video-control,
 * archive-playback and visual-PTZ methods skip CheckInit and call the proxy directly.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TallaRen.MilestonePlugin.Sdk.Proxy;
using TallaRen.Timex.Common.Commands;
using TallaRen.Timex.Messaging.Contracts.VideoArchive;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using MilestonePlugin;

namespace TallaRen.MilestonePlugin.Sdk
{
    internal sealed class MilestoneSdkFacade : IDisposable
    {
        /// <summary>
        /// Connection settings kept between calls, so a recreated proxy can be initialized again
        /// with the same values.
        /// </summary>
        private string authType;

        /// <summary>
        /// Set by CheckInit after the first Initialize and cleared by ReleaseSdk.
        /// SetConnectionSettings does not touch it, so settings changed after initialization only
        /// reach the proxy after RecreateSdk.
        /// </summary>
        private bool isInit;

        private string login;

        private string password;

        private IMileStone sdk;

        private Uri uri;

        /// <summary>
        /// Settings must be stored before CreateSdk, because the first CheckInit reads them from
        /// the fields.
        /// </summary>
        public MilestoneSdkFacade(Uri uri, string login, string password, string authType)
        {
            SetConnectionSettings(uri, login, password, authType);
            CreateSdk();
        }

        public void Dispose()
        {
            ReleaseSdk();
        }

        public void SetConnectionSettings(Uri pUri, string pLogin, string pPassword, string pAuthType)
        {
            uri = pUri;
            login = pLogin;
            password = pPassword;
            authType = pAuthType;
        }

        public void Connect()
        {
            CheckInit();
            sdk.Connect();
        }

        public List<string> GetCameraItemsWithStatus()
        {
            CheckInit();
            return sdk.GetCameraItemsWithStatus();
        }

        public List<string> GetRecordingServers()
        {
            CheckInit();
            return sdk.GetRecordingServers();
        }

        public List<string> LoadEvents(DateTime loadFrom)
        {
            CheckInit();
            return sdk.LoadEvents(loadFrom);
        }

        public List<string> LoadAlarms(DateTime loadFrom)
        {
            CheckInit();
            return sdk.LoadAlarms(loadFrom);
        }

        public bool IsEventServerConnect()
        {
            CheckInit();
            return sdk.IsEventServerConnect();
        }

        public (string version, string serverName) GetServerInfo()
        {
            CheckInit();
            return sdk.GetServerInfo();
        }

        public void LoadElements()
        {
            CheckInit();
            sdk.LoadElements();
        }

        public void StartRecord(string cameraId)
        {
            CheckInit();
            sdk.StartRecord(cameraId);
        }

        public VideoArchiveIntervalDto[] GetArchiveIntervals(string cameraId, DateTime fromTime, DateTime toTime)
        {
            CheckInit();
            return sdk.GetArchiveIntervals(cameraId, fromTime, toTime);
        }

        public void StopRecord(string cameraId)
        {
            CheckInit();
            sdk.StopRecord(cameraId);
        }

        public void SendData(string eventName, string eventType, string eventMessage, string cameraID)
        {
            CheckInit();
            sdk.SendDataToServer(eventName, eventType, eventMessage, cameraID);
        }

        public void SendAlarm(string alarmName, string alarmType, string alarmMessage, ushort state, string stateName, string description, string cameraID)
        {
            CheckInit();
            sdk.SendAlarmToServer(alarmName, alarmType, alarmMessage, state, stateName, description, cameraID);
        }

        /// <summary>
        /// Runs Initialize at most once per proxy instance. The flag is set only after Initialize
        /// returns; the proxy catches its own exceptions, so a failed initialize still marks the
        /// session initialized.
        /// </summary>
        private void CheckInit()
        {
            if (isInit)
                return;
            sdk.Initialize(uri, login, password, authType);
            isInit      = true;
        }

        /// <summary>
        /// Disposes the current proxy and builds a new one. Because ReleaseSdk clears isInit, the
        /// next checked call initializes the new proxy with the stored settings.
        /// </summary>
        internal void RecreateSdk()
        {
            ReleaseSdk();
            CreateSdk();
        }

        private void CreateSdk()
        {
            // Passes a default CancellationToken, which can never be canceled, to the canceler.
            // The proxy's client therefore gets no external cancellation from this class.
            sdk = new MilestonePlayerGrpcProxy(new CancellationTokenCanceler(new CancellationToken()));
        }

        private void ReleaseSdk()
        {
            // The field keeps its reference after disposal; only CreateSdk replaces it.
            sdk?.Dispose();
            isInit = false;
        }


        public void PtzMove(string cameraID, short pan, short tilt, short zoom)
        {
            CheckInit();
            sdk.PtzMove(cameraID, pan, tilt, zoom);
        }

        /// <summary>
        /// Skips CheckInit and passes the stored credentials straight to the proxy, so this works
        /// without a prior Initialize.
        /// </summary>
        public (IntPtr, IntPtr) CreateVideoControl()
        {
            return sdk.CreateVideoControl(uri, login, password, authType);
        }

        /// <summary>
        /// These playback and PTZ calls do no initialization check and depend on a video control
        /// created by CreateVideoControl.
        /// </summary>
        public void SetVideoControlSource(string cameraId, bool liveVideo)
        {
            sdk.SetVideoControlSource(cameraId, liveVideo);
        }

        public void ArchivePause()
        {
            sdk.ArchivePause();
        }

        public void ArchivePreviousFrame()
        {
            sdk.ArchivePreviousFrame();
        }

        public void ArchiveNextFrame()
        {
            sdk.ArchiveNextFrame();
        }

        public void ArchivePlay(float speed)
        {
            sdk.ArchivePlay(speed);
        }

        public void ArchiveGoTo(DateTime dateTime)
        {
            sdk.ArchiveGoTo(dateTime);
        }

        public DateTime GetCurrentTimestamp()
        {
            return sdk.GetCurrentTimestamp();
        }

        public void TurnOnVisualPtzManagement()
        {
            sdk.TurnOnVisualPtzManagement();
        }

        public void TurnOffVisualPtzManagement()
        {
            sdk.TurnOffVisualPtzManagement();
        }
    }
}
