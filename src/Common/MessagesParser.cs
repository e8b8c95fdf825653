using TallaRen.MilestonePlugin.Elements;
using TallaRen.MilestonePlugin.Sdk;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.Common.Controllers;
using TallaRen.Timex.Common.ExternalSystems;
using TallaRen.Timex.SDK.ExternalSystem.Events;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TallaRen.MilestonePlugin.Common {
    /// <summary>
    /// Класс для парсинга событий и алармов, получаемых с сервера
    /// </summary>
    internal sealed class MessagesParser {
        /// <summary>
        /// Для сохранения и передачи источников
        /// </summary>
        private readonly Dictionary<string, IElementContainer> dictContainers;

        /// <summary>
        /// Для сохранения и передачи источников
        /// </summary>
        private readonly IElementContainer elementContainer;

        /// <summary>
        /// Основной рабочий командный класс для работы с Milestone
        /// </summary>
        private readonly Func<MilestoneSdkFacade> mileStoneGetter;

        /// <summary>
        /// Конструктор
        /// </summary>
        public MessagesParser(Func<MilestoneSdkFacade> mileStoneGetter, IElementContainer elementContainer) {
            this.mileStoneGetter = mileStoneGetter;
            this.elementContainer = elementContainer;
            // This includes the DVR container itself. A duplicate ElementId makes ToDictionary
            // throw, which fails construction.
            dictContainers = elementContainer.SelfWithChildren().ToDictionary(item => item.ElementId, item => item);
        }

        /// <summary>
        /// Разбор событий с сервера
        /// </summary>
        /// <param name="loadFrom">Время, которое является нижней границей диапазона при загрузке событий начиная с которого мы хотим загрузить события из системы DVR</param>
        private IEnumerable<ExternalSystemEvent> LoadEvents(DateTime loadFrom) {
            // The SDK call happens here. Deserialization is deferred until LoadMessages
            // materializes the result.
            return mileStoneGetter.Invoke().LoadEvents(loadFrom).Select((string item) => {
                var eventLine = JsonConvert.DeserializeObject<EventLine>(item);
                // Every server event gets the same EventOther type.
                return CreateExternalSystemEvent(eventLine.Name, eventLine.SourceName, eventLine.Message, eventLine.Timestamp, eventLine.Id, eventLine.SourceId, Timex.SDK.Events.EEventTypes.EventOther);
            });
        }

        /// <summary>
        /// Разбор алармов с сервера
        /// </summary>
        /// <param name="loadFrom">Время, которое является нижней границей диапазона при загрузке событий начиная с которого мы хотим загрузить события из системы DVR</param>
        private IEnumerable<ExternalSystemEvent> LoadAlarms(DateTime loadFrom) {
            return mileStoneGetter.Invoke().LoadAlarms(loadFrom).Select((string item) => {
                var eventLine = JsonConvert.DeserializeObject<EventLine>(item);
                // Every alarm gets AlarmOther, which keeps alarms apart from events of the same
                // source.
                return CreateExternalSystemEvent(eventLine.Name, eventLine.SourceName, eventLine.Message, eventLine.Timestamp, eventLine.Id, eventLine.SourceId, Timex.SDK.Events.EEventTypes.AlarmOther);
            });
        }

        /// <summary>
        /// Разбор событий и алармов для синхронизации с сервером
        /// </summary>
        /// <param name="loadFrom">Время, которое является нижней границей диапазона при загрузке событий начиная с которого мы хотим загрузить события из системы DVR</param>
        public List<ExternalSystemEvent> LoadMessages(DateTime loadFrom) {
            var events = LoadEvents(loadFrom);
            var alarms = LoadAlarms(loadFrom);
            // Union yields events before alarms, and OrderBy is stable. An event and an alarm with
            // equal TimeUtc therefore keep the event first.
            return events.Union(alarms).OrderBy(item => item.TimeUtc).ToList();
        }

        /// <summary>
        /// Заполнение события
        /// </summary>
        /// <param name="name">Имя</param>
        /// <param name="sourceName">Имя объекта, вызвавшего событие</param>
        /// <param name="message">Сообщение</param>
        /// <param name="timestamp">Дата и время</param>
        /// <param name="id">Идентификатор события</param>
        /// <param name="sourceId">Идентификатор источника</param>
        /// <param name="type">Тип события</param>
        private ExternalSystemEvent CreateExternalSystemEvent(string name, string sourceName, string message, DateTime timestamp, Guid id, Guid sourceId, Timex.SDK.Events.EEventTypes type) {
            // Example: name "External Event" with source "Door 1" gives "External Event Door 1".
            // Any other name uses the message text.
            var eventMessage = name == "External Event" ? name + " " + sourceName : message;
            // The timestamp is passed through without time-zone conversion. A source id with no
            // matching container falls back to the DVR container.
            return new ExternalSystemEvent {
                Type = type,
                Description = eventMessage,
                TimeUtc = timestamp,
                ID = $"{id}",
                Source = dictContainers.ContainsKey(sourceId.ToString()) ? dictContainers[sourceId.ToString()] : elementContainer
            };
        }
    }
}
