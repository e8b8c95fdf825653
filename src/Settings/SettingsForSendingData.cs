using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Settings
{
    /// <summary>
    /// What a camera sends to the server as data: the page's editors bind to it, and the host
    /// stores it as JSON.
    /// Its strings start empty, so a field that nothing sets is sent empty.
    /// </summary>
    [JsonObject]
    public sealed class SettingsForSendingData : INotifyPropertyChanged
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

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string message = string.Empty;
        private string name = string.Empty;
        private string type = string.Empty;
    }
}
