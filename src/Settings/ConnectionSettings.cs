/*
 * Stores the server address, login, password and authentication scheme needed to reach the video
 * control, and derives an HTTP URI from the address. Setters raise PropertyChanged with explicit
 * nameof names only when the value changes, which lets a bound editor observe edits.
 */
using System;
using System.ComponentModel;
using System.Net;
using TallaRen.Timex.Shared.CommonClasses;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.Settings {
    [JsonObject]
    internal sealed class ConnectionSettings : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Defaults apply when the object is new or when populated JSON omits a key: Basic
        /// authentication and the loopback address.
        /// </summary>
        private AuthenticationSchemes authType = AuthenticationSchemes.Basic;
        private string ip = "127.0.0.1";
        private string login;
        private string password;

        [DXDisplayName(typeof(ConnectionSettings), nameof(ResManager.VideoControlAddress))]
        public string Ip {
            get => ip;
            set {
                if (value == ip) { return; }

                ip = value;
                OnPropertyChanged(nameof(Ip));
            }
        }

        [DXDisplayName(typeof(ConnectionSettings), nameof(ResManager.LoginName))]
        public string Login {
            get => login;
            set {
                if (value == login) {
                    return;
                }

                login = value;
                OnPropertyChanged(nameof(Login));
            }
        }

        [DXDisplayName(typeof(ConnectionSettings), nameof(ResManager.Password))]
        public string Password {
            get => password;
            set {
                if (value == password) {
                    return;
                }

                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        [DXDisplayName(typeof(ConnectionSettings), nameof(ResManager.AuthType))]
        public AuthenticationSchemes AuthType {
            get => authType;
            set {
                // Enum comparison by value; reselecting the same scheme raises nothing.
                if (authType == value) {
                    return;
                }

                authType = value;
                OnPropertyChanged(nameof(AuthType));
            }
        }

        [JsonIgnore] public Uri Uri => new Uri($"http://{ip}");
    }
}
