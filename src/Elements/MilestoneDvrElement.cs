/*
 * Represents a Milestone server as a composite element whose children are camera and
 * recording-server elements built from JSON strings that the SDK facade returns. ReadConfiguration
 * rebuilds that child list, and UpdateStatus connects, reads camera and server states and pushes
 * them down to the matching children. Status refreshes are throttled per element Id through an
 * entry in MemoryCache.Default that lives one second, and ReadConfiguration clears that entry so
 * the next refresh runs at once. GetEvents hands event loading to MessagesParser, and the settings
 * methods round-trip dvrProperties as JSON. The facade is fetched through the getter delegate on
 * every use.
 */
using TallaRen.MilestonePlugin.Common;
using TallaRen.MilestonePlugin.Sdk;
using TallaRen.MilestonePlugin.Sdk.Model;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.ArmoLibStandard.LinqEx;
using TallaRen.Timex.Common.Controllers;
using TallaRen.Timex.Common.ExternalSystems;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Events;
using TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;

namespace TallaRen.MilestonePlugin.Elements {
    /// <summary>Элемент укрупненной группировки: CCTV-система.</summary>
    internal sealed class MilestoneDvrElement : BaseElement, IComposite, IStatus, IReconfigure, IRealtime, ICollectEvents {
        /// <summary>Шаг считывания статуса</summary>
        private static readonly TimeSpan RealtimeStatusStepSec = TimeSpan.FromSeconds(1);
        /// <summary>Шаг чтения событий</summary>
        private static readonly TimeSpan RealtimeEventsStepSec = TimeSpan.FromSeconds(6);
        /// <summary>Время с которого следует подгружать события</summary>
        private static readonly TimeSpan RealtimePeriodInMinutes = TimeSpan.FromMinutes(2);

        /// <summary>Основной рабочий командный класс для работы с Milestone</summary>
        private readonly Func<MilestoneSdkFacade> mileStone;

        /// <summary>Настройки характерные для элемента DVR(Milestone сервер)</summary>
        /// <remarks>
        /// Такие настройки что либо специфичны для DVR-ки и будут введены либо парсятся из json
        /// </remarks>
        private readonly DvrProperties dvrProperties;

        /// <summary>Список элементов кого представляет собой данный DVR</summary>
        private List<IElement> children;

        /// <summary>Время последнего загруженного события</summary>
        private DateTime lastLoadedRealtimeEventTime;

        /// <summary>Конструктор</summary>
        public MilestoneDvrElement(string id, string name, Func<MilestoneSdkFacade> mileStone)
            : base(id, name) {
            this.mileStone = mileStone;
            dvrProperties = new DvrProperties();
            children = new List<IElement>();
            lastLoadedRealtimeEventTime = DateTime.UtcNow;
        }

        /// <inheritdoc />
        public override EType Type => EType.Composite;

        /// <inheritdoc />
        public int CollectEventsBatchSize => 1000;

        /// <inheritdoc />
        public IEnumerable<Event> GetEvents(IElementContainer elementContainer, DateTime timeLoadTo, TimeZoneInfo pluginTimeZone, ILifetimeInfo lifetimeInfo)
            => new MessagesParser(mileStone, elementContainer).LoadMessages(timeLoadTo);

        /// <inheritdoc />
        public IEnumerable<IElement> GetChildren() => children;

        /// <inheritdoc />
        public void StartRealtime(IElementContainer elementContainer) { }

        /// <inheritdoc />
        public void StopRealtime() { }

        /// <inheritdoc />
        public void Reconfigure(IElementContainer elementContainer, string settings, ILifetimeInfo lifetimeInfo) {
            // Reconfiguring reloads with deletion enabled, so children missing from the server
            // drop out before the sync operation is created.
            ReadConfiguration(true);
            OperationsController.CreateSyncConfigOperation(elementContainer.Id, lifetimeInfo.OperatorName);
        }

        /// <inheritdoc />
        public void UpdateStatus(IElementContainer elementContainer, IList<IElementContainer> allContainers, ICanceler canceler) {
            // Если статус для элемента не должен обновляться в данный момент он не обновляется
            if (MemoryCache.Default.Contains(Id)) {
                // The cache entry is added at the end of every run and removed by
                // ReadConfiguration, so calls within one second of a previous run do nothing.
                return;
            }

            // Both maps start empty so the finally block can still update children when connecting
            // fails: every camera then gets a null status and every server false.
            var dictCamer = new Dictionary<string, CameraStatus>();
            var dictServer = new Dictionary<string, bool>();
            // Active is set before connecting, so if Connect throws the element stays Active
            // instead of Working.
            elementContainer.Element.Statuses =
                new SystemStatusesManager(EExternalSystemStatus.Active);
            // Failures after the connect step, such as a bad JSON string or two items with the
            // same ObjectId in ToDictionary, propagate unchanged; any map built before the failure
            // is still used by the finally block.
            try {
                try {
                    // Инициализация подключения к компоненту SDK Milestone
                    mileStone.Invoke().Connect();

                    elementContainer.Element.Statuses = new SystemStatusesManager(EExternalSystemStatus.Working);

                    // A missing event-server connection adds StreamNotReady while keeping the
                    // Working status.
                    if (!mileStone.Invoke().IsEventServerConnect()) {
                        elementContainer.Element.Statuses.Add(EExternalSystemStatus.StreamNotReady);
                    }
                } catch {
                    // Any exception from Connect or from the event-server check surfaces as
                    // ConnectionException; the finally block still runs before it leaves the
                    // method.
                    throw new ConnectionException();
                }

                // получение статусов элементов дерева
                dictCamer = mileStone.Invoke().GetCameraItemsWithStatus()
                        .Select(JsonConvert.DeserializeObject<CameraSDK>)
                        .ToDictionary(item => item.CameraItem.FQID.ObjectId.ToString(), item => item.CameraStatus);

                // получение статусов серверов записи
                dictServer = mileStone.Invoke().GetRecordingServers()
                        .Select(JsonConvert.DeserializeObject<RecordingServerSDK>)
                        .ToDictionary(item => item.RecordingServerItem.FQID.ObjectId.ToString(), item => item.IsConnected);
            } finally {
                // обновление статусов элементов дерева
                foreach (var child in elementContainer.Children.Select(item => item.Element).OfType<CameraElement>()) {
                    // Children are matched by Id against the ObjectId strings used as map keys; a
                    // camera with no entry gets a null status.
                    child.UpdateStatus(dictCamer.TryGetValue(child.Id, out var status) ? status : null);
                }
                foreach (var child in elementContainer.Children.Select(item => item.Element).OfType<RecordingServerElement>()) {
                    // A server with no entry, or one reported as not connected, gets false, which
                    // RecordingServerElement turns into Active rather than Working.
                    child.UpdateStatus(dictServer.ContainsKey(child.Id) && dictServer[child.Id]);
                }
                // Added in finally, so even a failed attempt blocks retries for
                // RealtimeStatusStepSec; Add leaves an already present entry in place.
                MemoryCache.Default.Add(Id, string.Empty, DateTimeOffset.Now + RealtimeStatusStepSec);
            }
        }

        /// <inheritdoc />
        public SettingsControl GetReconfigureSettingsControl() => null;

        /// <inheritdoc />
        public override void SetSettings(string settings)
            => JsonConvert.PopulateObject(settings, dvrProperties);

        /// <inheritdoc />
        public override string GetSettings()
            => JsonConvert.SerializeObject(dvrProperties);

        /// <summary>Обновление сведений о лицензии и версии сервера Milestone</summary>
        public void UpdateLicenseInfo() {
            // The stored values go into dvrProperties and so become part of the JSON returned by
            // GetSettings.
            var (productLicense, productVersion) = mileStone.Invoke().GetServerInfo();
            dvrProperties.ProductLicense = productLicense;
            dvrProperties.ProductVersion = productVersion;
        }

        /// <summary>Добавление нового объекта в систему</summary>
        public void AddElement(IElement element) {
            // Null elements are ignored rather than stored in the child list.
            if (element is null) {
                return;
            }

            children.Add(element);
        }

        /// <summary>Загрузка объектов из системы.</summary>
        /// <param name="deleteNotFoundElements">Удалить объекты которые не нашли соответствия в обновлённой коллекции.</param>
        public void ReadConfiguration(bool deleteNotFoundElements) {
            // The facade reloads its element data before the camera and server lists are read
            // below.
            mileStone.Invoke().LoadElements();
            // Removing the throttle entry lets the next UpdateStatus fill in real statuses for the
            // newly built children without waiting.
            MemoryCache.Default.Remove(Id);

            // загрузка камер
            var camerasList = mileStone.Invoke().GetCameraItemsWithStatus()
                .Select(camera => {
                    var cameraSdk = JsonConvert.DeserializeObject<CameraSDK>(camera);
                    // Each camera is a new instance, so the rebuilt child list replaces earlier
                    // camera objects even when their Ids match.
                    return new CameraElement(null, cameraSdk.CameraItem.FQID.ObjectId.ToString(), cameraSdk.CameraItem.Name, mileStone)
                        .Do(it => {
                            it.UpdateCameraProperties(cameraSdk.CameraItem);
                            // A null status is applied until UpdateStatus supplies the camera's
                            // real state.
                            it.UpdateStatus(null);
                        });
                })
                .ToList();

            // загрузка серверов записи
            var serversList = mileStone.Invoke().GetRecordingServers()
                .Select(server => {
                    var serverSdk = JsonConvert.DeserializeObject<RecordingServerSDK>(server);
                    return new RecordingServerElement(serverSdk.RecordingServerItem.FQID.ObjectId.ToString(), serverSdk.RecordingServerItem.Name)
                        .Do(it => {
                            it.UpdateRecordingServerProperties(serverSdk.RecordingServerItem.FQID.ObjectId.ToString(), serverSdk.RecordingServerItem.Name);
                            // False gives a new server the Active status until UpdateStatus
                            // reports it as connected.
                            it.UpdateStatus(false);
                        });
                })
                .ToList();

            // Current children are compared with the freshly loaded lists by Id through ExceptBy;
            // the elements it keeps are treated as no longer found on the server.
            var deletedCameraElements = children.OfType<CameraElement>().ExceptBy(camerasList, element => element.Id, element => element.Id).ToList();
            var deletedRecordingServerElements = children.OfType<RecordingServerElement>().ExceptBy(serversList, element => element.Id, element => element.Id).ToList();

            // For example, with children A and B and cameras B and C now returned, A is the
            // not-found element: with the flag set, A is marked deleted and the children become
            // the new B and C; without the flag, they become B, C and the old A.
            if (deleteNotFoundElements) {
                foreach (var cameraElement in deletedCameraElements) {
                    cameraElement.IsDeleted = true;
                }
                foreach (var recordingServerElement in deletedRecordingServerElements) {
                    recordingServerElement.IsDeleted = true;
                }
            }

            // Not-found elements survive only while their IsDeleted flag is false, so one marked
            // deleted by an earlier reconfiguration stays out for good.
            var cameraElements = camerasList.Concat(deletedCameraElements).Where(item => !item.IsDeleted);
            var recordingServerElements = serversList.Concat(deletedRecordingServerElements).Where(item => !item.IsDeleted);

            // Cameras come first and servers after them in the list that replaces children, which
            // is what GetChildren then returns.
            children = cameraElements.OfType<IElement>().Union(recordingServerElements.OfType<IElement>()).ToList();
        }
    }
}
