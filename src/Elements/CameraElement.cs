/*
 * Exposes one camera as an element that offers live and archive video controls, archive interval
 * queries, PTZ, recording, and alarm and data sending. The camera's state lives in a
 * CameraProperties object. SetSettings fills it from JSON, or UpdateCameraProperties fills it from
 * a CameraItem. Each command passes properties.CameraID to the facade, so that ID has to be set
 * before commands make sense. UpdateStatus turns CameraStatus flags into a single status.
 */
using System;
using TallaRen.MilestonePlugin.Common;
using TallaRen.MilestonePlugin.Sdk;
using TallaRen.MilestonePlugin.Sdk.Model;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.MilestonePlugin.UI;
using TallaRen.Timex.ArmoLibStandard.LinqEx;
using TallaRen.Timex.Common.Others;
using TallaRen.Timex.Messaging.Contracts.VideoArchive;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using Newtonsoft.Json;
using static TallaRen.Timex.SDK.ExternalSystem.EExternalSystemStatus;


namespace TallaRen.MilestonePlugin.Elements
{
    internal sealed class CameraElement : BaseElement, IPlayOnlineVideo, IRecord, IPlayArchiveVideo,
        IPtz, ISendAlarm, ISendData
    {
        /// <summary>
        /// The pool is built only when a video control is first requested. The factory is called
        /// for each control, so each one takes the pool of the settings current at that moment.
        /// </summary>
        private readonly Func<AsyncPool<VideoControlBillet>> videoControlsPool;
        /// <summary>
        /// This is a factory, not an instance; each command calls it again and uses whatever facade
        /// it returns at that moment.
        /// </summary>
        private readonly Func<MilestoneSdkFacade> _mileStone;
        private const string PTZStr = "PTZ";
        private const string YesStr = "yes";

        private readonly CameraProperties properties;

        /// <summary>
        /// Nothing in this class reads or sets this flag.
        /// </summary>
        public bool IsDeleted;

        public CameraElement(Func<AsyncPool<VideoControlBillet>> videoControlsPool,
            string id, string name, Func<MilestoneSdkFacade> mileStone) : base(id, name)
        {
            this.videoControlsPool = videoControlsPool;
            _mileStone = mileStone;
            properties = new CameraProperties();
        }

        public override EType Type => EType.ExternalElement;

        /// <summary>
        /// The overload that takes record settings gives no control; only the overload without
        /// settings builds a player.
        /// </summary>
        public ArchiveVideoControl GetArchiveVideoControl(IElementContainer elementContainer, string recordSettings) => null;

        /// <summary>
        /// The false flag makes the control an archive player over the same properties object; the
        /// online variant passes true.
        /// </summary>
        public ArchiveVideoControl GetArchiveVideoControl(IElementContainer elementContainer) =>
            new UserPlayerControl(videoControlsPool(), properties, false);

        public VideoArchiveIntervalDto[] GetArchiveIntervals(IElementContainer elementContainer,
            DateTime fromTime, DateTime toTime, ILifetimeInfo lifetimeInfo) =>
            _mileStone().GetArchiveIntervals(properties.CameraID, fromTime, toTime);

        public VideoControl GetOnlineVideoControl(IElementContainer elementContainer) =>
            new UserPlayerControl(videoControlsPool(), properties, true);

        public void PtzMove(IElementContainer elementContainer, short pan, short tilt, short zoom, ILifetimeInfo lifetimeInfo) =>
            _mileStone().PtzMove(properties.CameraID, pan, tilt, zoom);

        /// <summary>
        /// Recording starts on the facade, and the method returns null instead of a record
        /// identifier.
        /// </summary>
        public string Record(IElementContainer elementContainer, ILifetimeInfo lifetimeInfo)
        {
            _mileStone().StartRecord(properties.CameraID);
            return null;
        }

        public void StopRecord(IElementContainer elementContainer, ILifetimeInfo lifetimeInfo) =>
            _mileStone().StopRecord(properties.CameraID);

        public void SendAlarm(IElementContainer elementContainer, string settings, ILifetimeInfo lifetimeInfo)
        {
            // When settings is null, nothing is populated, and the alarm goes out with the
            // defaults of a fresh SettingsForSendingAlarm.
            var settingForSendingAlarm = new SettingsForSendingAlarm();
            // PopulateObject overwrites only the members present in the JSON; absent ones keep
            // their defaults.
            settings.IfNotNull(item => JsonConvert.PopulateObject(item, settingForSendingAlarm));

            _mileStone().SendAlarm(settingForSendingAlarm.Name,
                settingForSendingAlarm.Type,
                settingForSendingAlarm.Message,
                (ushort)settingForSendingAlarm.State,
                settingForSendingAlarm.StateName,
                settingForSendingAlarm.Description,
                properties.CameraID);
        }

        public SettingsControl GetSettingsSendAlarmControl() => new SendAlarmSettingsControl();

        public void SendData(IElementContainer elementContainer, string settings, ILifetimeInfo lifetimeInfo)
        {
            var settingForSendingData = new SettingsForSendingData();
            // As with alarms, null settings send the default values of SettingsForSendingData.
            settings.IfNotNull(item => JsonConvert.PopulateObject(item, settingForSendingData));

            _mileStone().SendData(settingForSendingData.Name,
                settingForSendingData.Type,
                settingForSendingData.Message,
                properties.CameraID);
        }

        public SettingsControl GetSettingsSendDataControl() => new SendDataSettingsControl();

        /// <summary>
        /// Because this populates the existing object rather than replacing it, fields missing from
        /// the JSON keep their earlier values.
        /// </summary>
        public override void SetSettings(string settings) => JsonConvert.PopulateObject(settings, properties);

        public override string GetSettings() => JsonConvert.SerializeObject(properties);

        public void UpdateCameraProperties(CameraItem camera)
        {
            properties.CameraName = camera.Name;
            // The Guid's default ToString gives the hyphenated 36-character form, which every
            // command then sends as the camera ID.
            properties.CameraID = camera.FQID.ObjectId.ToString();
            // HasPTZ is true only if the "PTZ" key exists and its value lowercases to "yes". So
            // "Yes" gives true, while "true" or a null value gives false.
            properties.HasPTZ = camera.Properties.ContainsKey(PTZStr) &&
                                 camera.Properties[PTZStr]?.ToLower() == YesStr;
        }

        public void UpdateStatus(CameraStatus status)
        {
            // With no status at all, the camera is reported as Unknown.
            if (status == null)
            {
                Statuses = new SystemStatusesManager(new[] { Unknown });
                return;
            }

            // Any of these makes the camera Error: disabled, not started, error, or no connection.
            // Otherwise it is Recording or Ok. For example, Enabled=false with Recording=true
            // still gives Error.
            Statuses = new SystemStatusesManager(
                new[]
                {
                    !status.Enabled ||
                    !status.Started ||
                    status.Error ||
                    status.ErrorNoConnection
                        ? EExternalSystemStatus.Error
                        : status.Recording
                            ? EExternalSystemStatus.Recording
                            : Ok
                });
        }
    }
}
