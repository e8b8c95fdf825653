/*
 * Exposes a Milestone video system to the host as a DVR plugin: it builds element objects for the
 * root, cameras and recording servers, hands out settings controls and keeps the connection
 * settings as JSON. All SDK access goes through lazily made facades that read the one shared
 * settings object when first used. SetConnectionSettings fills that object in place and throws
 * away the shared facade and the video-control pool, so the next use builds them from the new
 * values. Elements reach the facade and pool through lambdas that read the fields on each call, so
 * a replaced instance is picked up without rebuilding the elements.
 */
using TallaRen.MilestonePlugin.Common;
using TallaRen.MilestonePlugin.Elements;
using TallaRen.MilestonePlugin.Sdk;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.MilestonePlugin.UI;
using TallaRen.Timex.ArmoLibStandard.LinqEx;
using TallaRen.Timex.Common.ExternalSystems;
using TallaRen.Timex.Common.Others;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Attributes;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using TallaRen.Timex.Shared.CommonClasses;
using TallaRen.Timex.TimexSharedStandard.Log;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace TallaRen.MilestonePlugin
{
    [ExternalSystemPlugin("Milestone", EGroup.Dvr, "b3b0ba6e-36e1-4bf5-8e49-3705878b76bc")]
    [Export(typeof(IPlugin))]
    internal sealed class MilestonePlugin : IPlugin
    {
        private static readonly TimexLogger TimexLogger = TimexLog.ForContext(typeof(MilestonePlugin));
        /// <summary>
        /// One instance for the plugin's lifetime, changed in place by PopulateObject, so every
        /// facade factory sees the latest values when it runs.
        /// </summary>
        private readonly ConnectionSettings connectionSettings = new ConnectionSettings();
        private readonly Lazy<MileStoneCameraSettingsControl> lazyCameraControl = new Lazy<MileStoneCameraSettingsControl>();
        private readonly Lazy<ConnectionSettingsControl> lazyConnectionControl = new Lazy<ConnectionSettingsControl>();
        private readonly Lazy<MileStoneDvrPropertiesControl> lazyDvrPropertiesControl = new Lazy<MileStoneDvrPropertiesControl>();
        private readonly Lazy<MileStoneRecordingServerSettingsControl> lazyRecordingServerPropertiesControl = new Lazy<MileStoneRecordingServerSettingsControl>();
        /// <summary>
        /// Stays null until SetCacheProvider runs, so a root or camera element that reads it
        /// earlier fails with a null reference.
        /// </summary>
        private Lazy<MilestoneSdkFacade> milestoneSdk;
        /// <summary>
        /// Assigned only in SetConnectionSettings, and only when the incoming JSON differs from the
        /// current settings.
        /// </summary>
        private Lazy<AsyncPool<VideoControlBillet>> videoControlsPool;

        public bool NeedFullElementContainerForGetSettingsControl => true;

        /// <summary>
        /// Nothing connects here; the settings are read when Value is first used, not when this
        /// Lazy is made.
        /// </summary>
        public void SetCacheProvider(IElementContainer root, ICacheProvider cache, CancellationToken cancelToken) =>
            milestoneSdk = new Lazy<MilestoneSdkFacade>(() => new MilestoneSdkFacade(connectionSettings.Uri, connectionSettings.Login, connectionSettings.Password, connectionSettings.AuthType.ToString()));

        public void OnStop(IElementContainer root) { }

        public void Initialize(string pluginId) { }

        public void SetTimeZone(TimeZoneInfo timeZone) { }

        public void FillElements(IPluginInfo pluginInfo, IElementContainer root)
        {
            // A child is added to its parent DVR only if the parent's Element is already set when
            // the child comes up in this sequence.
            foreach (IElementContainer elementContainer in root.SelfWithChildren())
            {
                switch (elementContainer.Type)
                {
                    case EType.Root:
                        // Assigns root.Element rather than elementContainer.Element.
                        root.Element = new MilestoneDvrElement(root.Id, root.Name, () => milestoneSdk.Value);
                        break;
                    case EType.Camera:
                        elementContainer.Element = new CameraElement(() => videoControlsPool.Value, elementContainer.ElementId, elementContainer.Name, () => milestoneSdk.Value);
                        break;
                    case EType.MilestoneRecordingServer:
                        elementContainer.Element = new RecordingServerElement(elementContainer.ElementId, elementContainer.Name);
                        break;
                    default:
                        // An unknown type stops the fill partway, and the containers handled
                        // before it keep their elements.
                        throw new ArgumentException();
                }

                if (elementContainer.Settings != null)
                {
                    elementContainer.Element.SetSettings(elementContainer.Settings);
                }

                if (elementContainer.Parent?.Element is MilestoneDvrElement parentDvrElement)
                {
                    parentDvrElement.AddElement(elementContainer.Element);
                }
            }
        }

        /// <summary>
        /// The wizard gets a new control on each call, seeded with the current settings as JSON,
        /// while the settings page reuses one cached control.
        /// </summary>
        public SettingsControl GetConnectionSettingsControl(EAppearanceType type) =>
            type switch
            {
                EAppearanceType.Wizard => new WizardConnectionSettingsControl().Do(item => item.SetSettings(JsonConvert.SerializeObject(connectionSettings))),
                EAppearanceType.Settings => lazyConnectionControl.Value,
                _ => throw new ArgumentException(),
            };

        /// <summary>
        /// One control per type, made on first request and shared by every element of that type.
        /// </summary>
        public SettingsControl GetSettingsControl(IElementContainer element, EType type) =>
            type switch
            {
                EType.Root => lazyDvrPropertiesControl.Value,
                EType.Camera => lazyCameraControl.Value,
                EType.MilestoneRecordingServer => lazyRecordingServerPropertiesControl.Value,
                _ => throw new ArgumentException(),
            };

        public void SetConnectionSettings(string settings)
        {
            // Comparing serialized text means that resending the same settings keeps the existing
            // facade and pool.
            if (settings == JsonConvert.SerializeObject(connectionSettings))
            {
                return;
            }

            // PopulateObject only overwrites properties that appear in the JSON, so a missing
            // property keeps its earlier value.
            JsonConvert.PopulateObject(settings, connectionSettings);
            try
            {
                // A facade that was already made holds the old values, so it is released and the
                // next operation makes one from the new settings.
                if (milestoneSdk?.IsValueCreated ?? false)
                {
                    milestoneSdk.Value.Dispose();
                    milestoneSdk = new Lazy<MilestoneSdkFacade>(() => new MilestoneSdkFacade(connectionSettings.Uri, connectionSettings.Login, connectionSettings.Password, connectionSettings.AuthType.ToString()));
                }

                if (videoControlsPool?.IsValueCreated ?? false)
                {
                    videoControlsPool.Value.Dispose();
                }

                // Replaced on every change, so the pool is only built when a camera next asks for
                // a video control.
                videoControlsPool = new Lazy<AsyncPool<VideoControlBillet>>(() => new AsyncPool<VideoControlBillet>(CreateVideoControlInProcess, 4, 8));
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the new settings stay applied even if
                // releasing the old objects failed.
                TimexLogger.Error(ex);
            }
        }

        public string GetConnectionSettings() => JsonConvert.SerializeObject(connectionSettings);

        /// <summary>
        /// Works synchronously on a throwaway facade built from the current settings, and reports
        /// success as an already completed task.
        /// </summary>
        public Task TestConnectionAsync(CancellationToken cancellationToken)
        {
            try
            {
                using (MilestoneSdkFacade sdkFacade = new MilestoneSdkFacade(connectionSettings.Uri, connectionSettings.Login, connectionSettings.Password, connectionSettings.AuthType.ToString()))
                {
                    sdkFacade.Connect();
                }
            }
            catch (Exception ex)
            {
                TimexLogger.Error(ex);
                // The caller sees only the localized message, and the cause is kept only in the
                // log.
                throw new Exception(ResManager.ConnectFailed);
            }

            return Task.CompletedTask;
        }

        public void SynchronizeConfiguration(IElementContainer root, ILifetimeInfo lifetimeInfo)
        {
        }

        /// <summary>
        /// Relies on FillElements having put a MilestoneDvrElement on the root; any other element
        /// makes the cast throw. Configuration is read first, then settings are applied, then
        /// license info is refreshed.
        /// </summary>
        public void ReadConfiguration(IElementContainer root, ILifetimeInfo lifetimeInfo)
        {
            ((MilestoneDvrElement)root.Element).ReadConfiguration(false);

            ((MilestoneDvrElement)root.Element)
                .Do(item => item.SetSettings(root.Settings))
                .UpdateLicenseInfo();
        }

        public void FinalizePlugin(IElementContainer root)
        {
        }

        public ECategoryRequiringSynchronization GetCategoriesRequiringSynchronization(IElementContainer root) => ECategoryRequiringSynchronization.None;

        /// <summary>
        /// Only instances that were actually created are disposed, so shutting down never opens a
        /// connection.
        /// </summary>
        public void Dispose()
        {
            if (milestoneSdk?.IsValueCreated ?? false)
            {
                milestoneSdk.Value.Dispose();
            }

            if (videoControlsPool?.IsValueCreated ?? false)
            {
                videoControlsPool.Value.Dispose();
            }
        }

        /// <summary>
        /// Each pooled item gets its own facade, separate from the shared one, and the billet
        /// carries that facade together with the handles it made.
        /// </summary>
        private VideoControlBillet CreateVideoControlInProcess()
        {
            MilestoneSdkFacade sdkFacade = new MilestoneSdkFacade(connectionSettings.Uri, connectionSettings.Login, connectionSettings.Password, connectionSettings.AuthType.ToString());
            (IntPtr controlHandle, IntPtr windowHandle) = sdkFacade.CreateVideoControl();

            return new VideoControlBillet
            {
                SdkFacade = sdkFacade,
                ControlHandle = controlHandle,
                WindowHandle = windowHandle
            };
        }
    }
}
