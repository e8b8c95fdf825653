/*
 * Base class for elements, holding an Id and Name fixed at construction and a settable Statuses.
 * Subclasses supply Type and the settings serialization. GetServiceSettings returns null unless a
 * subclass overrides it.
 */
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;

namespace TallaRen.MilestonePlugin.Elements
{
    internal abstract class BaseElement : IElement
    {
        public abstract EType Type { get; }

        public abstract void SetSettings(string settings);
        public abstract string GetSettings();

        #region Members

        internal BaseElement(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }

        /// <summary>
        /// The constructor leaves this null until something assigns it; CameraElement.UpdateStatus
        /// replaces it on each call.
        /// </summary>
        public SystemStatusesManager Statuses { get; set; }

        public virtual string GetServiceSettings() => null;

        #endregion
    }
}
