/*
 * Holds one camera's display name, identifier and PTZ flag as a JSON-serializable object for
 * property-grid style editing. Each setter compares the new value with the stored field and raises
 * PropertyChanged only on a real change, so repeated assignment of the same value stays silent.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using TallaRen.Timex.Shared.CommonClasses;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Settings
{
    [JsonObject]
    public sealed class CameraProperties : INotifyPropertyChanged
    {
        /// <summary>
        /// The label comes from the resource key ResManager.Name, shared with other settings
        /// classes, not from a key named after this property.
        /// </summary>
        [DXDisplayName(typeof(CameraProperties), nameof(ResManager.Name))]
        public string CameraName
        {
            get => cameraName;
            set
            {
                // String == compares by value, so null replacing null or equal text fires no
                // event.
                if(value == cameraName) return;
                cameraName = value;
                OnPropertyChanged();
            }
        }

        [DXDisplayName(typeof(CameraProperties), nameof(HasPTZ))]
        public bool HasPTZ
        {
            get => hasPTZ;
            set
            {
                if(value == hasPTZ) return;
                hasPTZ = value;
                OnPropertyChanged();
            }
        }

        [DXDisplayName(typeof(CameraProperties), nameof(ResManager.ID))]
        public string CameraID
        {
            get => cameraID;
            set
            {
                if(value == cameraID) return;
                cameraID = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the null-conditional call does nothing; the name comes from
            // CallerMemberName, so each setter reports its own property.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string cameraID;
        private string cameraName;
        private bool hasPTZ;
    }
}
