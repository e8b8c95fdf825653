/*
 * Edits one SettingsForSendingAlarm object through five DevExpress editors and exchanges it with
 * the host as JSON. The constructor builds the controls, passes SetupUI to the localizer helper,
 * binds each editor two-way to a settings property, and only then subscribes to PropertyChanged,
 * so each later edit raises the settings-changed event. The cleanup action is handed to
 * components, which Dispose(bool) disposes.
 */
using System;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Newtonsoft.Json;
using System.Reactive.Disposables;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.Shared.CommonClasses;
using TallaRen.Timex.ArmoLibStandard.LinqEx;

namespace TallaRen.MilestonePlugin.UI {

    public sealed class SendAlarmSettingsControl : Timex.SDK.ExternalSystem.UI.SettingsControl
    {
        public SendAlarmSettingsControl()
        {
            // Both fields must exist before SetBindings and SetSettings, which use them.
            bindings = new CompositeDisposable();
            dataSettings = new SettingsForSendingAlarm();
            InitializeComponent();
            LocalizerUIHelper.Create(ref components, SetupUI);
            SetBindings();
            dataSettings.PropertyChanged += PropertiesOnPropertyChanged;
            // Removes the handler and disposes the bindings, which are what this object's lifetime
            // controls.
            Disposable.Create( () =>
            {
                dataSettings.PropertyChanged -= PropertiesOnPropertyChanged;
                bindings?.Dispose();
            }).ToContainer(ref components);
        }

        /// <summary>
        /// Holds the disposables returned by each Bind call, so all five bindings can be released
        /// at once.
        /// </summary>
        readonly CompositeDisposable bindings;
        /// <summary>
        /// A single instance is used for the whole lifetime. The bindings point at it, so it is
        /// refilled in place rather than replaced.
        /// </summary>
        readonly SettingsForSendingAlarm dataSettings;

        void SetupUI()
        { 
            layoutControlItemAlarmName.Text      = ResManager.AlarmName;
            layoutControlItemAlarmType.Text      = ResManager.AlarmType;
            layoutControlItemAlarmMessage.Text   = ResManager.Message;
            layoutControlItemAlarmState.Text     = ResManager.AlarmState;
            layoutControlItemAlarmDescription.Text      = ResManager.Description;
            // The state list feeds the lookup: RecName is shown and RecType is stored as
            // EditValue, which the binding writes to State.
            lookUpEditAlarmState.Properties.DataSource  = RepositoreFactory.GetAlarmStatesList();
        }

        void SetBindings()
        {
            bindings.Add(textEditAlarmName.Bind(it => it.EditValue, dataSettings, it => it.Name, DataSourceUpdateMode.OnPropertyChanged));
            bindings.Add(textEditAlarmType.Bind(it => it.EditValue, dataSettings, it => it.Type, DataSourceUpdateMode.OnPropertyChanged));
            bindings.Add(textEditAlarmMessage.Bind(it => it.EditValue, dataSettings, it => it.Message, DataSourceUpdateMode.OnPropertyChanged));
            bindings.Add(lookUpEditAlarmState.Bind(it => it.EditValue, dataSettings, it => it.State, DataSourceUpdateMode.OnPropertyChanged));
            bindings.Add(textEditAlarmDescription.Bind(it => it.EditValue, dataSettings, it => it.Description, DataSourceUpdateMode.OnPropertyChanged));
        }

        /// <summary>
        /// Serializes the same object the editors are bound to, so it reflects the latest edits.
        /// </summary>
        public override string GetSettings() => JsonConvert.SerializeObject(dataSettings);

        public override void SetSettings(string settings)
        {
            // The handler is detached while loading, so filling the object does not report a user
            // change for each property.
            dataSettings.PropertyChanged -= PropertiesOnPropertyChanged;
            settings.IfNotNull(item =>
            {
                // PopulateObject overwrites only the properties present in the JSON. Absent
                // properties keep their current values, and the bound editors stay attached to the
                // same object.
                JsonConvert.PopulateObject(item, dataSettings);
            });
            dataSettings.PropertyChanged += PropertiesOnPropertyChanged;
        }

        void PropertiesOnPropertyChanged(object sender, PropertyChangedEventArgs e) => FireSettingsChangedEvent();

        /// <summary>
        /// StateName takes the displayed text of the chosen row, so it stays in step with the State
        /// value from the binding.
        /// </summary>
        void lookUpEditState_EditValueChanged(object sender, EventArgs e) => dataSettings.StateName = (sender as LookUpEdit)?.Text;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        void InitializeComponent()
        {
            layoutControlAlarmRoot = new DevExpress.XtraLayout.LayoutControl();
            lookUpEditAlarmState = new DevExpress.XtraEditors.LookUpEdit();
            textEditAlarmName = new DevExpress.XtraEditors.TextEdit();
            textEditAlarmType = new DevExpress.XtraEditors.TextEdit();
            textEditAlarmMessage = new DevExpress.XtraEditors.TextEdit();
            textEditAlarmDescription = new DevExpress.XtraEditors.TextEdit();
            layoutControlGroupAlarmRoot = new DevExpress.XtraLayout.LayoutControlGroup();
            layoutControlItemAlarmName = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemAlarmType = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemAlarmMessage = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemAlarmState = new DevExpress.XtraLayout.LayoutControlItem();
            layoutControlItemAlarmDescription = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(layoutControlAlarmRoot)).BeginInit();
            layoutControlAlarmRoot.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(lookUpEditAlarmState.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmMessage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlGroupAlarmRoot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmMessage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmState)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmDescription)).BeginInit();
            SuspendLayout();
            // 
            // layoutControlAlarmRoot
            // 
            layoutControlAlarmRoot.AllowCustomization = false;
            layoutControlAlarmRoot.Controls.Add(lookUpEditAlarmState);
            layoutControlAlarmRoot.Controls.Add(textEditAlarmName);
            layoutControlAlarmRoot.Controls.Add(textEditAlarmType);
            layoutControlAlarmRoot.Controls.Add(textEditAlarmMessage);
            layoutControlAlarmRoot.Controls.Add(textEditAlarmDescription);
            layoutControlAlarmRoot.Dock = DockStyle.Fill;
            layoutControlAlarmRoot.Location = new System.Drawing.Point(0, 0);
            layoutControlAlarmRoot.Name = "layoutControlAlarmRoot";
            layoutControlAlarmRoot.Root = layoutControlGroupAlarmRoot;
            layoutControlAlarmRoot.Size = new System.Drawing.Size(328, 122);
            layoutControlAlarmRoot.TabIndex = 0;
            layoutControlAlarmRoot.Text = "layoutControl1";
            // 
            // lookUpEditAlarmState
            // 
            lookUpEditAlarmState.Location = new System.Drawing.Point(172, 74);
            lookUpEditAlarmState.Name = "lookUpEditAlarmState";
            lookUpEditAlarmState.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] { new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo) });
            lookUpEditAlarmState.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] { new DevExpress.XtraEditors.Controls.LookUpColumnInfo("RecName", "Имя") });
            lookUpEditAlarmState.Properties.DisplayMember = "RecName";
            lookUpEditAlarmState.Properties.ShowHeader = false;
            lookUpEditAlarmState.Properties.ValueMember = "RecType";
            lookUpEditAlarmState.Size = new System.Drawing.Size(154, 20);
            lookUpEditAlarmState.StyleController = layoutControlAlarmRoot;
            lookUpEditAlarmState.TabIndex = 9;
            lookUpEditAlarmState.EditValueChanged += lookUpEditState_EditValueChanged;
            // 
            // textEditAlarmName
            // 
            textEditAlarmName.Location = new System.Drawing.Point(172, 2);
            textEditAlarmName.Name = "textEditAlarmName";
            textEditAlarmName.Size = new System.Drawing.Size(154, 20);
            textEditAlarmName.StyleController = layoutControlAlarmRoot;
            textEditAlarmName.TabIndex = 8;
            // 
            // textEditAlarmType
            // 
            textEditAlarmType.Location = new System.Drawing.Point(172, 26);
            textEditAlarmType.Name = "textEditAlarmType";
            textEditAlarmType.Size = new System.Drawing.Size(154, 20);
            textEditAlarmType.StyleController = layoutControlAlarmRoot;
            textEditAlarmType.TabIndex = 8;
            // 
            // textEditAlarmMessage
            // 
            textEditAlarmMessage.Location = new System.Drawing.Point(172, 50);
            textEditAlarmMessage.Name = "textEditAlarmMessage";
            textEditAlarmMessage.Size = new System.Drawing.Size(154, 20);
            textEditAlarmMessage.StyleController = layoutControlAlarmRoot;
            textEditAlarmMessage.TabIndex = 8;
            // 
            // textEditAlarmDescription
            // 
            textEditAlarmDescription.Location = new System.Drawing.Point(172, 98);
            textEditAlarmDescription.Name = "textEditAlarmDescription";
            textEditAlarmDescription.Size = new System.Drawing.Size(154, 20);
            textEditAlarmDescription.StyleController = layoutControlAlarmRoot;
            textEditAlarmDescription.TabIndex = 9;
            // 
            // layoutControlGroupAlarmRoot
            // 
            layoutControlGroupAlarmRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            layoutControlGroupAlarmRoot.GroupBordersVisible = false;
            layoutControlGroupAlarmRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] { layoutControlItemAlarmName, layoutControlItemAlarmType, layoutControlItemAlarmMessage, layoutControlItemAlarmState, layoutControlItemAlarmDescription });
            layoutControlGroupAlarmRoot.Name = "Root";
            layoutControlGroupAlarmRoot.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            layoutControlGroupAlarmRoot.Size = new System.Drawing.Size(328, 122);
            layoutControlGroupAlarmRoot.TextVisible = false;
            // 
            // layoutControlItemAlarmName
            // 
            layoutControlItemAlarmName.Control = textEditAlarmName;
            layoutControlItemAlarmName.CustomizationFormText = "layoutControlItemEventName";
            layoutControlItemAlarmName.Location = new System.Drawing.Point(0, 0);
            layoutControlItemAlarmName.Name = "layoutControlItemAlarmName";
            layoutControlItemAlarmName.Size = new System.Drawing.Size(328, 24);
            layoutControlItemAlarmName.TextSize = new System.Drawing.Size(167, 13);
            // 
            // layoutControlItemAlarmType
            // 
            layoutControlItemAlarmType.Control = textEditAlarmType;
            layoutControlItemAlarmType.CustomizationFormText = "layoutControlItemEventType";
            layoutControlItemAlarmType.Location = new System.Drawing.Point(0, 24);
            layoutControlItemAlarmType.Name = "layoutControlItemAlarmType";
            layoutControlItemAlarmType.Size = new System.Drawing.Size(328, 24);
            layoutControlItemAlarmType.Text = "layoutControlItemEventName";
            layoutControlItemAlarmType.TextSize = new System.Drawing.Size(167, 13);
            // 
            // layoutControlItemAlarmMessage
            // 
            layoutControlItemAlarmMessage.Control = textEditAlarmMessage;
            layoutControlItemAlarmMessage.CustomizationFormText = "layoutControlItemEventMessage";
            layoutControlItemAlarmMessage.Location = new System.Drawing.Point(0, 48);
            layoutControlItemAlarmMessage.Name = "layoutControlItemAlarmMessage";
            layoutControlItemAlarmMessage.Size = new System.Drawing.Size(328, 24);
            layoutControlItemAlarmMessage.Text = "layoutControlItemEventName";
            layoutControlItemAlarmMessage.TextSize = new System.Drawing.Size(167, 13);
            // 
            // layoutControlItemAlarmState
            // 
            layoutControlItemAlarmState.Control = lookUpEditAlarmState;
            layoutControlItemAlarmState.Location = new System.Drawing.Point(0, 72);
            layoutControlItemAlarmState.Name = "layoutControlItemAlarmState";
            layoutControlItemAlarmState.Size = new System.Drawing.Size(328, 24);
            layoutControlItemAlarmState.TextSize = new System.Drawing.Size(167, 13);
            // 
            // layoutControlItemAlarmDescription
            // 
            layoutControlItemAlarmDescription.Control = textEditAlarmDescription;
            layoutControlItemAlarmDescription.CustomizationFormText = "layoutControlItemAlarmDescription";
            layoutControlItemAlarmDescription.Location = new System.Drawing.Point(0, 96);
            layoutControlItemAlarmDescription.Name = "layoutControlItemAlarmDescription";
            layoutControlItemAlarmDescription.Size = new System.Drawing.Size(328, 26);
            layoutControlItemAlarmDescription.TextSize = new System.Drawing.Size(167, 13);
            // 
            // SendAlarmSettingsControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(layoutControlAlarmRoot);
            Name = "SendAlarmSettingsControl";
            Size = new System.Drawing.Size(328, 122);
            ((System.ComponentModel.ISupportInitialize)(layoutControlAlarmRoot)).EndInit();
            layoutControlAlarmRoot.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(lookUpEditAlarmState.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmMessage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(textEditAlarmDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlGroupAlarmRoot)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmMessage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmState)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(layoutControlItemAlarmDescription)).EndInit();
            ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl layoutControlAlarmRoot;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupAlarmRoot;
        private DevExpress.XtraEditors.LookUpEdit lookUpEditAlarmState;
        private DevExpress.XtraEditors.TextEdit textEditAlarmName;
        private DevExpress.XtraEditors.TextEdit textEditAlarmType;
        private DevExpress.XtraEditors.TextEdit textEditAlarmMessage;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAlarmName;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAlarmType;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAlarmMessage;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAlarmState;
        private TextEdit textEditAlarmDescription;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAlarmDescription;

        #endregion
    }
}
