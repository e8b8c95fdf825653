// Stand-in for the host's plug-in SDK: the contracts a plug-in implements, the element tree the
// host hands it, statuses, events and the base classes of its settings pages and players.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using TallaRen.Timex.Common.ExternalSystems;
using TallaRen.Timex.Messaging.Contracts.VideoArchive;
using TallaRen.Timex.SDK.ExternalSystem;
using TallaRen.Timex.SDK.ExternalSystem.Events;
using TallaRen.Timex.SDK.ExternalSystem.Interfaces;
using TallaRen.Timex.SDK.ExternalSystem.UI;

namespace TallaRen.Timex.SDK.ExternalSystem
{
    public enum EType { Root, Composite, Camera, ExternalElement, RecordingServer, MilestoneRecordingServer }

    public enum EExternalSystemStatus { Unknown, Ok, Working, Active, Error, Recording, StreamNotReady }

    /// <summary>The statuses an element shows at once.</summary>
    public sealed class SystemStatusesManager : List<EExternalSystemStatus>
    {
        public SystemStatusesManager(params EExternalSystemStatus[] statuses) : base(statuses) { }
    }
}

namespace TallaRen.Timex.SDK.ExternalSystem.Attributes
{
    public enum EGroup { Dvr }

    /// <summary>Names a plug-in to the host; MEF hands these values on as the export's metadata.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExternalSystemPluginAttribute : Attribute
    {
        public ExternalSystemPluginAttribute(string name, EGroup group, string id)
        {
            Name = name;
            Group = group;
            Id = id;
        }

        public string Name { get; }
        public EGroup Group { get; }
        public string Id { get; }
    }
}

namespace TallaRen.Timex.SDK.Events
{
    public enum EEventTypes { EventOther, AlarmOther }
}

namespace TallaRen.Timex.SDK.ExternalSystem.Events
{
    public class Event
    {
        public SDK.Events.EEventTypes Type { get; set; }
        public string Description { get; set; }
        public DateTime TimeUtc { get; set; }
        public string ID { get; set; }
        public IElementContainer Source { get; set; }
    }

    public class ExternalSystemEvent : Event { }
}

namespace TallaRen.Timex.SDK.ExternalSystem.Interfaces
{
    public interface ICacheProvider { }

    public interface IPluginInfo { }

    public interface ILifetimeInfo
    {
        string OperatorName { get; }
    }

    public interface ICanceler
    {
        CancellationToken Token { get; }
    }

    public interface IElement
    {
        EType Type { get; }
        string Id { get; }
        string Name { get; }
        SystemStatusesManager Statuses { get; set; }
        void SetSettings(string settings);
        string GetSettings();
        string GetServiceSettings();
    }

    /// <summary>A node of the host's element tree: what the host stores of an element, and the plug-in's element for it.</summary>
    public interface IElementContainer
    {
        string Id { get; }
        string ElementId { get; }
        string Name { get; }
        EType Type { get; }
        string Settings { get; }
        IElement Element { get; set; }
        IElementContainer Parent { get; }
        IList<IElementContainer> Children { get; }
    }

    public static class ElementContainerEx
    {
        /// <summary>The container first, then every container below it, each before its own children.</summary>
        public static IEnumerable<IElementContainer> SelfWithChildren(this IElementContainer container)
        {
            yield return container;
            foreach (IElementContainer child in container.Children)
            {
                foreach (IElementContainer item in child.SelfWithChildren())
                {
                    yield return item;
                }
            }
        }
    }

    /// <summary>The host's element container.</summary>
    public sealed class ElementContainer : IElementContainer
    {
        public ElementContainer(EType type, string elementId, string name, string settings = null, ElementContainer parent = null)
        {
            Type = type;
            ElementId = elementId;
            Name = name;
            Settings = settings;
            Parent = parent;
            parent?.Children.Add(this);
        }

        public string Id { get; } = Guid.NewGuid().ToString();
        public string ElementId { get; }
        public string Name { get; }
        public EType Type { get; }
        public string Settings { get; set; }
        public IElement Element { get; set; }
        public IElementContainer Parent { get; }
        public IList<IElementContainer> Children { get; } = new List<IElementContainer>();
    }

    public interface IPlugin : IDisposable
    {
        bool NeedFullElementContainerForGetSettingsControl { get; }
        void Initialize(string pluginId);
        void SetTimeZone(TimeZoneInfo timeZone);
        void SetCacheProvider(IElementContainer root, ICacheProvider cache, CancellationToken cancelToken);
        void SetConnectionSettings(string settings);
        string GetConnectionSettings();
        Task TestConnectionAsync(CancellationToken cancellationToken);
        SettingsControl GetConnectionSettingsControl(EAppearanceType type);
        SettingsControl GetSettingsControl(IElementContainer element, EType type);
        void FillElements(IPluginInfo pluginInfo, IElementContainer root);
        void ReadConfiguration(IElementContainer root, ILifetimeInfo lifetimeInfo);
        void SynchronizeConfiguration(IElementContainer root, ILifetimeInfo lifetimeInfo);
        ECategoryRequiringSynchronization GetCategoriesRequiringSynchronization(IElementContainer root);
        void OnStop(IElementContainer root);
        void FinalizePlugin(IElementContainer root);
    }
}

namespace TallaRen.Timex.SDK.ExternalSystem.InteractionInterfaces
{
    public interface IComposite
    {
        IEnumerable<IElement> GetChildren();
    }

    public interface IStatus
    {
        void UpdateStatus(IElementContainer elementContainer, IList<IElementContainer> allContainers, ICanceler canceler);
    }

    public interface IReconfigure
    {
        void Reconfigure(IElementContainer elementContainer, string settings, ILifetimeInfo lifetimeInfo);
        SettingsControl GetReconfigureSettingsControl();
    }

    public interface IRealtime
    {
        void StartRealtime(IElementContainer elementContainer);
        void StopRealtime();
    }

    public interface ICollectEvents
    {
        int CollectEventsBatchSize { get; }
        IEnumerable<Event> GetEvents(IElementContainer elementContainer, DateTime timeLoadTo, TimeZoneInfo pluginTimeZone, ILifetimeInfo lifetimeInfo);
    }

    public interface IPlayOnlineVideo
    {
        VideoControl GetOnlineVideoControl(IElementContainer elementContainer);
    }

    public interface IPlayArchiveVideo
    {
        ArchiveVideoControl GetArchiveVideoControl(IElementContainer elementContainer);
        ArchiveVideoControl GetArchiveVideoControl(IElementContainer elementContainer, string recordSettings);
        VideoArchiveIntervalDto[] GetArchiveIntervals(IElementContainer elementContainer, DateTime fromTime, DateTime toTime, ILifetimeInfo lifetimeInfo);
    }

    public interface IRecord
    {
        string Record(IElementContainer elementContainer, ILifetimeInfo lifetimeInfo);
        void StopRecord(IElementContainer elementContainer, ILifetimeInfo lifetimeInfo);
    }

    public interface IPtz
    {
        void PtzMove(IElementContainer elementContainer, short pan, short tilt, short zoom, ILifetimeInfo lifetimeInfo);
    }

    public interface ISendAlarm
    {
        void SendAlarm(IElementContainer elementContainer, string settings, ILifetimeInfo lifetimeInfo);
        SettingsControl GetSettingsSendAlarmControl();
    }

    public interface ISendData
    {
        void SendData(IElementContainer elementContainer, string settings, ILifetimeInfo lifetimeInfo);
        SettingsControl GetSettingsSendDataControl();
    }
}

namespace TallaRen.Timex.SDK.ExternalSystem.UI
{
    public enum EAppearanceType { Wizard, Settings }

    /// <summary>A page of settings the host shows and stores as a string.</summary>
    public abstract class SettingsControl : UserControl
    {
        public event EventHandler SettingsChanged;

        public abstract string GetSettings();

        public abstract void SetSettings(string settings);

        protected void FireSettingsChangedEvent() => SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A live video player the host shows.</summary>
    public abstract class VideoControl : UserControl
    {
        public abstract bool HasVisualPtzManagement();
        public abstract void TurnOnVisualPtzManagement();
        public abstract void TurnOffVisualPtzManagement();
        public abstract bool GetHasAudioFlag();
        public abstract void Mute();
        public abstract void Unmute();
        public abstract void SetVolume(int volume);
    }

    /// <summary>A player that also plays the archive.</summary>
    public abstract class ArchiveVideoControl : VideoControl
    {
        public abstract void Pause();
        public abstract DateTime? GoToPreviousFrame();
        public abstract DateTime? GoToNextFrame();
        public abstract void SetSpeed(float speed);
        public abstract void SyncArchiveTime(DateTime currentArchiveTime);
    }
}
