/*
 * Carries the product license and version strings as a JSON-serializable object. The two setters
 * skip equal values and otherwise raise PropertyChanged with the caller's property name, so only
 * real changes reach listeners.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TallaRen.Timex.Shared.CommonClasses;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Settings
{
    [JsonObject]
    public sealed class DvrProperties: INotifyPropertyChanged
    {
        [DXDisplayName(typeof(DvrProperties), nameof(ResManager.License))]
        public string ProductLicense
        {
            get => productLicense;
            set
            {
                if(value == productLicense) return;
                productLicense = value;
                // CallerMemberName fills in "ProductLicense", so the event names the property and
                // not this helper.
                OnPropertyChanged();
            }
        }

        [DXDisplayName(typeof(DvrProperties), nameof(ResManager.Version))]
        public string ProductVersion
        {
            get => productVersion;
            set
            {
                if(value == productVersion) return;
                productVersion = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private string productLicense;
        private string productVersion;
    }
}
