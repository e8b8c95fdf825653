/*
 * Keeps a recording server's name and identifier as a JSON-serializable object for display and
 * editing. Setters ignore assignments equal to the current value and raise PropertyChanged with
 * the property name supplied by CallerMemberName, so subscribers see one event per real change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TallaRen.Timex.Shared.CommonClasses;
using JetBrains.Annotations;
using Newtonsoft.Json;

// ReSharper disable ExplicitCallerInfoArgument

namespace TallaRen.MilestonePlugin.Settings
{
    [JsonObject]
    internal sealed class RecordingServerProperties: INotifyPropertyChanged
    {
        /// <summary>
        /// Both labels reuse generic resource keys, Name and ID, as the camera settings do.
        /// </summary>
        [DXDisplayName(typeof(RecordingServerProperties), nameof(ResManager.Name))]
        public string RecordingServerName
        {
            get => recordingServerName;
            set
            {
                if(value == recordingServerName) return;
                recordingServerName = value;
                OnPropertyChanged();
            }
        }

        [DXDisplayName(typeof(RecordingServerProperties), nameof(ResManager.ID))]
        public string RecordingServerID
        {
            get => recordingServerID;
            set
            {
                if(value == recordingServerID) return;
                recordingServerID = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Null-conditional invoke: raising with no handlers attached is a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string recordingServerID;
        private string recordingServerName;
    }
}
