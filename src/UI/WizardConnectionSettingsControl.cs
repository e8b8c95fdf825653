/*
 * Lets the user enter the server address, authentication scheme, login and password, and passes
 * them to the host as JSON. The editors are bound to one ConnectionSettings instance that updates
 * as each editor's value changes; its PropertyChanged handler raises the settings-changed event.
 * SetSettings overlays incoming JSON onto that same instance and rebinds, and GetSettings
 * serializes it. The handler subscription is removed when the components container is disposed.
 */
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Disposables;
using TallaRen.MilestonePlugin.Settings;
using TallaRen.Timex.ArmoLibStandard.LinqEx;
using TallaRen.Timex.Common.Constants;
using TallaRen.Timex.SDK.ExternalSystem.UI;
using TallaRen.Timex.Shared.CommonClasses;
using Newtonsoft.Json;

namespace TallaRen.MilestonePlugin.UI
{
    internal sealed class WizardConnectionSettingsControl : SettingsControl
    {
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraEditors.TextEdit textEditPassword;
        private DevExpress.XtraEditors.TextEdit textEditLogin;
        private DevExpress.XtraEditors.TextEdit textEditServerAddress;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemServerAddress;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemLogin;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemPassword;
        private DevExpress.XtraEditors.LookUpEdit lookUpEditAuthType;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemAuthType;

        public WizardConnectionSettingsControl()
        {
            // Created before SetBindings, which binds the editors to this instance.
            settings = new ConnectionSettings();
            InitializeComponent();
            SetBindings();
            settings.PropertyChanged += PropertiesOnPropertyChanged;
            // SetupUI supplies the captions from resources and the scheme list for the lookup
            // editor.
            LocalizerUIHelper.Create(ref components, SetupUI);
            DisposableComponent.ToContainer(Disposable.Create(() =>
            {
                settings.PropertyChanged -= PropertiesOnPropertyChanged;
            }),
                ref components);
        }

        private readonly ConnectionSettings settings;

        private void SetBindings()
        {
            // OnPropertyChanged mode writes to settings as the editor value changes, not only on
            // validation.
            textEditServerAddress.DataBindings.Redefine(settings, v => v.Ip,
                System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            // The lookup's ValueMember is RecType, so the RecType of the chosen row is what
            // reaches AuthType.
            lookUpEditAuthType.DataBindings.Redefine(settings, v => v.AuthType,
                System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            textEditLogin.DataBindings.Redefine(settings, v => v.Login,
                System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);

            textEditPassword.DataBindings.Redefine(settings, v => v.Password,
                System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged);
        }

        private void SetupUI()
        {
            layoutControlItemServerAddress.Text = ResManager.VideoControlAddress;
            layoutControlItemAuthType.Text = ResManager.AuthType;
            layoutControlItemLogin.Text = ResManager.LoginName;
            layoutControlItemPassword.Text = ResManager.Password;
            // The list must hold rows exposing the RecName and RecType members the designer
            // configures.
            lookUpEditAuthType.Properties.DataSource = RepositoreFactory.GetMileStoneAuthentication();
        }

        public override string GetSettings()
        {
            // Uri is skipped by JsonIgnore; the four other properties, password included, are
            // written.
            return JsonConvert.SerializeObject(settings);
        }

        public override void SetSettings(string setSettings)
        {
            // Null input leaves settings untouched. PopulateObject sets only keys present in the
            // JSON, so absent keys keep their current values, and each setter that changes a value
            // raises PropertyChanged.
            setSettings.IfNotNull(item => JsonConvert.PopulateObject(item, settings));

            // Rebinding after the overlay makes the editors show the populated values.
            SetBindings();
        }

        private void PropertiesOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Every change, including those made by SetSettings, reaches the host as a
            // settings-changed event.
            FireSettingsChangedEvent();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing components runs the unsubscribe registered in the constructor.
            if(disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("ReSharper", "RedundantNameQualifier",
            Justification = Justifications.NECESSARY_FOR_DESIGNER)]
        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.lookUpEditAuthType = new DevExpress.XtraEditors.LookUpEdit();
            this.textEditPassword = new DevExpress.XtraEditors.TextEdit();
            this.textEditLogin = new DevExpress.XtraEditors.TextEdit();
            this.textEditServerAddress = new DevExpress.XtraEditors.TextEdit();
            this.Root = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemServerAddress = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemLogin = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemPassword = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemAuthType = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lookUpEditAuthType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditServerAddress.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemServerAddress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemLogin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemAuthType)).BeginInit();
            this.SuspendLayout();
            //
            // layoutControl1
            //
            this.layoutControl1.AllowCustomization = false;
            this.layoutControl1.Controls.Add(this.lookUpEditAuthType);
            this.layoutControl1.Controls.Add(this.textEditPassword);
            this.layoutControl1.Controls.Add(this.textEditLogin);
            this.layoutControl1.Controls.Add(this.textEditServerAddress);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(2449, 0, 650, 400);
            this.layoutControl1.Root = this.Root;
            this.layoutControl1.Size = new System.Drawing.Size(482, 197);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.Text = "layoutControl1";
            //
            // lookUpEditAuthType
            //
            this.lookUpEditAuthType.Location = new System.Drawing.Point(170, 72);
            this.lookUpEditAuthType.Name = "lookUpEditAuthType";
            this.lookUpEditAuthType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.DropDown)});
            this.lookUpEditAuthType.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("RecName", "Name")});
            this.lookUpEditAuthType.Properties.DisplayMember = "RecName";
            this.lookUpEditAuthType.Properties.DropDownRows = 1;
            this.lookUpEditAuthType.Properties.ShowHeader = false;
            this.lookUpEditAuthType.Properties.ValueMember = "RecType";
            this.lookUpEditAuthType.Size = new System.Drawing.Size(312, 20);
            this.lookUpEditAuthType.StyleController = this.layoutControl1;
            this.lookUpEditAuthType.TabIndex = 7;
            //
            // textEditPassword
            //
            this.textEditPassword.Location = new System.Drawing.Point(172, 50);
            this.textEditPassword.Name = "textEditPassword";
            this.textEditPassword.Properties.PasswordChar = '*';
            this.textEditPassword.Size = new System.Drawing.Size(308, 20);
            this.textEditPassword.StyleController = this.layoutControl1;
            this.textEditPassword.TabIndex = 6;
            //
            // textEditLogin
            //
            this.textEditLogin.Location = new System.Drawing.Point(172, 26);
            this.textEditLogin.Name = "textEditLogin";
            this.textEditLogin.Size = new System.Drawing.Size(308, 20);
            this.textEditLogin.StyleController = this.layoutControl1;
            this.textEditLogin.TabIndex = 5;
            //
            // textEditServerAddress
            //
            this.textEditServerAddress.Location = new System.Drawing.Point(172, 2);
            this.textEditServerAddress.Name = "textEditServerAddress";
            this.textEditServerAddress.Properties.Mask.EditMask = "(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2" +
    "}|2[0-4][0-9]|25[0-5])";
            this.textEditServerAddress.Size = new System.Drawing.Size(308, 20);
            this.textEditServerAddress.StyleController = this.layoutControl1;
            this.textEditServerAddress.TabIndex = 4;
            //
            // Root
            //
            this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.Root.GroupBordersVisible = false;
            this.Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemServerAddress,
            this.layoutControlItemLogin,
            this.layoutControlItemPassword,
            this.layoutControlItemAuthType});
            this.Root.Name = "Root";
            this.Root.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.Root.Size = new System.Drawing.Size(482, 197);
            this.Root.TextVisible = false;
            //
            // layoutControlItemServerAddress
            //
            this.layoutControlItemServerAddress.Control = this.textEditServerAddress;
            this.layoutControlItemServerAddress.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemServerAddress.Name = "layoutControlItemServerAddress";
            this.layoutControlItemServerAddress.ShowInCustomizationForm = false;
            this.layoutControlItemServerAddress.Size = new System.Drawing.Size(482, 24);
            this.layoutControlItemServerAddress.TextSize = new System.Drawing.Size(158, 13);
            //
            // layoutControlItemLogin
            //
            this.layoutControlItemLogin.Control = this.textEditLogin;
            this.layoutControlItemLogin.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItemLogin.Name = "layoutControlItemLogin";
            this.layoutControlItemLogin.ShowInCustomizationForm = false;
            this.layoutControlItemLogin.Size = new System.Drawing.Size(482, 24);
            this.layoutControlItemLogin.TextSize = new System.Drawing.Size(158, 13);
            //
            // layoutControlItemPassword
            //
            this.layoutControlItemPassword.Control = this.textEditPassword;
            this.layoutControlItemPassword.Location = new System.Drawing.Point(0, 48);
            this.layoutControlItemPassword.Name = "layoutControlItemPassword";
            this.layoutControlItemPassword.ShowInCustomizationForm = false;
            this.layoutControlItemPassword.Size = new System.Drawing.Size(482, 24);
            this.layoutControlItemPassword.TextSize = new System.Drawing.Size(158, 13);
            //
            // layoutControlItemAuthType
            //
            this.layoutControlItemAuthType.Control = this.lookUpEditAuthType;
            this.layoutControlItemAuthType.Location = new System.Drawing.Point(0, 72);
            this.layoutControlItemAuthType.Name = "layoutControlItemAuthType";
            this.layoutControlItemAuthType.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlItemAuthType.Size = new System.Drawing.Size(482, 125);
            this.layoutControlItemAuthType.TextSize = new System.Drawing.Size(158, 13);
            //
            // WizardConnectionSettingsControl
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutControl1);
            this.Name = "WizardConnectionSettingsControl";
            this.Size = new System.Drawing.Size(482, 197);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lookUpEditAuthType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditServerAddress.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemServerAddress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemLogin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemAuthType)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
