/*
 * Declares the calls made on the video system. These are setting up and opening a connection,
 * listing cameras and recording servers, reading server information, starting and stopping
 * recording, and sending or loading alarms and events. They also cover archive intervals, PTZ
 * moves, and an embedded video control with live or archive playback. Initialize is the only
 * member taking the server address and credentials apart from CreateVideoControl, which takes its
 * own copy. Lists come back as strings, and the type is IDisposable.
 */
using System;
using System.Collections.Generic;
using TallaRen.Timex.Messaging.Contracts.VideoArchive;

namespace MilestonePlugin
{
    /// <summary>
    /// The calls the plug-in makes on the video system: the proxy runs the helper process, and the
    /// gRPC client inside it talks to that process.
    /// </summary>
    internal interface IMileStone : IDisposable
    {
        void Initialize(Uri pUri, string pLogin, string password, string authType);
        void Connect();
        List<string> GetCameraItemsWithStatus();
        List<string> GetRecordingServers();
        (string version, string serverName) GetServerInfo();
        void LoadElements();
        bool IsEventServerConnect();
        void StartRecord(string cameraId);
        void StopRecord(string cameraId);
        void SendDataToServer(string eventName, string eventType, string eventMessage, string cameraID);
        void SendAlarmToServer(string alarmName, string alarmType, string alarmMessage, ushort state, string stateName, string description, string cameraID);
        List<string> LoadAlarms(DateTime loadFrom);
        List<string> LoadEvents(DateTime loadFrom);
        VideoArchiveIntervalDto[] GetArchiveIntervals(string cameraId, DateTime fromTime, DateTime toTime);
        void PtzMove(string cameraID, short pan, short tilt, short zoom);
        (IntPtr, IntPtr) CreateVideoControl(Uri uri, string login, string password, string authType);
        void SetVideoControlSource(string cameraId, bool liveVideo);
        void ArchivePause();
        void ArchivePlay(float speed);
        void ArchiveGoTo(DateTime dateTime);
        void ArchivePreviousFrame();
        void ArchiveNextFrame();
        DateTime GetCurrentTimestamp();
        void TurnOnVisualPtzManagement();
        void TurnOffVisualPtzManagement();
    }
}
