/*
 * Lets the user edit an event name, type and message stored in a SettingsForSendingData object,
 * and passes that object to and from the host as JSON. Each text box is two-way bound to one
 * property, so typing updates the object at once. While the handler is attached, each property
 * change raises the settings-changed event. Loading settings detaches the handler so that
 * populating reports no change.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows.Forms;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.ArmoLibStandard.LinqEx;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using TallaRen.Timex.Shared.CommonClasses;
using DevExpress.XtraEditors;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.UI
{
    internal sealed partial class SendDataSettingsControl: SettingsControl
    {
        /// <summary>
        /// Holds the three text bindings so they can be disposed together.
        /// </summary>
        private readonly CompositeDisposable bindings = new CompositeDisposable();
        private readonly SettingsForSendingData dataSettings = new SettingsForSendingData();

        public SendDataSettingsControl()
        {
            InitializeComponent();
            LocalizerUIHelper.Create(ref components, SetupUI);
            SetBindings();

            dataSettings.PropertyChanged += PropertiesOnPropertyChanged;
            Disposable.Create(
                    () =>
                    {
                        // Unsubscribing stops dataSettings from keeping a reference to this
                        // control after disposal.
                        dataSettings.PropertyChanged -= PropertiesOnPropertyChanged;

                        bindings?.Dispose();
                    })
                .ToContainer(ref components);
        }

        private void SetupUI()
        {
            layoutControlItemEventName.Text = ResManager.EventName;
            layoutControlItemEventType.Text = ResManager.EventType;
            layoutControlItemEventMessage.Text = ResManager.Message;
        }

        private void SetBindings()
        {
            // OnPropertyChanged pushes each edit into dataSettings as soon as the value changes,
            // not when the box is validated.
            bindings.Add(textEditEventName.Bind(te => te.EditValue, dataSettings, it => it.Name, DataSourceUpdateMode.OnPropertyChanged));
            bindings.Add(textEditEventType.Bind(te => te.EditValue, dataSettings, it => it.Type, DataSourceUpdateMode.OnPropertyChanged));
            bindings.Add(textEditEventMessage.Bind(te => te.EditValue, dataSettings, it => it.Message, DataSourceUpdateMode.OnPropertyChanged));
        }

        public override string GetSettings() => JsonConvert.SerializeObject(dataSettings);

        public override void SetSettings(string settings)
        {
            // Detached while populating so that loading host settings does not echo a
            // settings-changed event for each property set.
            dataSettings.PropertyChanged -= PropertiesOnPropertyChanged;

            // PopulateObject overwrites only the properties present in the JSON and keeps the rest
            // at their current values.
            settings.IfNotNull(item => JsonConvert.PopulateObject(item, dataSettings));

            dataSettings.PropertyChanged += PropertiesOnPropertyChanged;
        }

        private void PropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FireSettingsChangedEvent();
        }
    }
}
