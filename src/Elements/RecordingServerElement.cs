using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.SDK.ExternalSystem;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Elements {
    /// <summary>
    /// Класс для определения элемента RecordingServer, содержащего следующие параметры: идентификатор, имя, статус
    /// </summary>
    internal sealed class RecordingServerElement : BaseElement {
        /// <summary>
        /// Настройки характерные для RecordingServer(Milestone сервер записи)
        /// </summary>
        /// <remarks>
        /// Такие настройки что либо специфичны для RecordingServer-ра и будут введены либо парсятся из json
        /// </remarks>
        private readonly RecordingServerProperties properties = new RecordingServerProperties();

        /// <summary>
        /// Конструктор
        /// </summary>
        public RecordingServerElement(string id, string name)
            : base(id, name) {
        }

        /// <inheritdoc />
        public override EType Type => EType.RecordingServer;

        /// <summary>
        /// Признак удаления элемента на уровне системы
        /// </summary>
        public bool IsDeleted;

        /// <summary>
        /// Функция обновления свойств для RecordingServer
        /// </summary>
        /// <param name="id">Идентификатор</param>
        /// <param name="name">Имя</param>
        public void UpdateRecordingServerProperties(string id, string name) {
            // These values are what GetSettings serializes.
            properties.RecordingServerName = name;
            properties.RecordingServerID = id;
        }

        /// <inheritdoc />
        public override void SetSettings(string settings) => JsonConvert.PopulateObject(settings, properties);

        /// <inheritdoc />
        public override string GetSettings() => JsonConvert.SerializeObject(properties);

        /// <summary>
        /// Функция обновления статуса для RecordingServer
        /// </summary>
        /// <param name="status">Статус</param>
        public void UpdateStatus(bool status) {
            // A disconnected server shows Active, not an error status. Only a connected one shows
            // Working.
            Statuses = new SystemStatusesManager(status ? EExternalSystemStatus.Working : EExternalSystemStatus.Active);
        }
    }
}
