using Newtonsoft.Json;
using System;

namespace TallaRen.MilestonePlugin.Common {
    /// <summary>
    /// Подготовка данных из сообщений с сервера для их дальнейшего парсинга
    /// </summary>
    [JsonObject]
    internal class EventLine {
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Имя объекта, вызвавшего событие
        /// </summary>
        public string SourceName { get; set; }

        /// <summary>
        /// Сообщение
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Дата и время
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Идентификатор события
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Идентификатор источника
        /// </summary>
        public Guid SourceId { get; set; }
    }
}
