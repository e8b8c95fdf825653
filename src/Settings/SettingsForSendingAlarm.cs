using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Settings
{
    /// <summary>
    /// The alarm a camera raises on the server: the page's editors bind to it, and the host stores
    /// it as JSON. State is the alarm state number, StateName its shown name.
    /// Its strings start empty, so a field that nothing sets is sent empty.
    /// </summary>
    [JsonObject]
    public sealed class SettingsForSendingAlarm : INotifyPropertyChanged
    {
        public string Name
        {
            get => name;
            set
            {
                if(value == name) return;
                name = value;
                OnPropertyChanged();
            }
        }

        public string Type
        {
            get => type;
            set
            {
                if(value == type) return;
                type = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get => message;
            set
            {
                if(value == message) return;
                message = value;
                OnPropertyChanged();
            }
        }

        public int State
        {
            get => state;
            set
            {
                if(value == state) return;
                state = value;
                OnPropertyChanged();
            }
        }

        public string StateName
        {
            get => stateName;
            set
            {
                if(value == stateName) return;
                stateName = value;
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if(value == description) return;
                description = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string description = string.Empty;
        private string message = string.Empty;
        private string name = string.Empty;
        private int state;
        private string stateName = string.Empty;
        private string type = string.Empty;
    }
}
