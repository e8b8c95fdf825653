namespace TallaRen.MilestonePlugin.UI
{
    internal sealed partial class SendDataSettingsControl
    {
        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.textEditEventName = new DevExpress.XtraEditors.TextEdit();
            this.textEditEventType = new DevExpress.XtraEditors.TextEdit();
            this.textEditEventMessage = new DevExpress.XtraEditors.TextEdit();
            this.Root = new DevExpress.XtraLayout.LayoutControlGroup();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItemEventName = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemEventType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemEventMessage = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.textEditEventName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditEventType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditEventMessage.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEventName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEventType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEventMessage)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControl1
            // 
            this.layoutControl1.AllowCustomization = false;
            this.layoutControl1.Controls.Add(this.textEditEventName);
            this.layoutControl1.Controls.Add(this.textEditEventType);
            this.layoutControl1.Controls.Add(this.textEditEventMessage);
            this.layoutControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.Root = this.Root;
            this.layoutControl1.Size = new System.Drawing.Size(557, 335);
            this.layoutControl1.TabIndex = 0;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // textEditEventName
            // 
            this.textEditEventName.Location = new System.Drawing.Point(172, 12);
            this.textEditEventName.Name = "textEditEventName";
            this.textEditEventName.Size = new System.Drawing.Size(373, 20);
            this.textEditEventName.StyleController = this.layoutControl1;
            this.textEditEventName.TabIndex = 8;
            // 
            // textEditEventType
            // 
            this.textEditEventType.Location = new System.Drawing.Point(172, 36);
            this.textEditEventType.Name = "textEditEventType";
            this.textEditEventType.Size = new System.Drawing.Size(373, 20);
            this.textEditEventType.StyleController = this.layoutControl1;
            this.textEditEventType.TabIndex = 8;
            // 
            // textEditEventMessage
            // 
            this.textEditEventMessage.Location = new System.Drawing.Point(172, 60);
            this.textEditEventMessage.Name = "textEditEventMessage";
            this.textEditEventMessage.Size = new System.Drawing.Size(373, 20);
            this.textEditEventMessage.StyleController = this.layoutControl1;
            this.textEditEventMessage.TabIndex = 8;
            // 
            // Root
            // 
            this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.Root.GroupBordersVisible = false;
            this.Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.emptySpaceItem1,
            this.layoutControlItemEventName,
            this.layoutControlItemEventType,
            this.layoutControlItemEventMessage});
            this.Root.Name = "Root";
            this.Root.Size = new System.Drawing.Size(557, 335);
            this.Root.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 72);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(537, 243);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItemEventName
            // 
            this.layoutControlItemEventName.Control = this.textEditEventName;
            this.layoutControlItemEventName.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemEventName.Name = "layoutControlItemEventName";
            this.layoutControlItemEventName.Size = new System.Drawing.Size(537, 24);
            this.layoutControlItemEventName.TextSize = new System.Drawing.Size(157, 13);
            // 
            // layoutControlItemEventType
            // 
            this.layoutControlItemEventType.Control = this.textEditEventType;
            this.layoutControlItemEventType.CustomizationFormText = "layoutControlItemEventType";
            this.layoutControlItemEventType.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItemEventType.Name = "layoutControlItemEventType";
            this.layoutControlItemEventType.Size = new System.Drawing.Size(537, 24);
            this.layoutControlItemEventType.Text = "layoutControlItemEventType";
            this.layoutControlItemEventType.TextSize = new System.Drawing.Size(157, 13);
            // 
            // layoutControlItemEventMessage
            // 
            this.layoutControlItemEventMessage.Control = this.textEditEventMessage;
            this.layoutControlItemEventMessage.CustomizationFormText = "layoutControlItemEventMessage";
            this.layoutControlItemEventMessage.Location = new System.Drawing.Point(0, 48);
            this.layoutControlItemEventMessage.Name = "layoutControlItemEventMessage";
            this.layoutControlItemEventMessage.Size = new System.Drawing.Size(537, 24);
            this.layoutControlItemEventMessage.Text = "layoutControlItemEventMessage";
            this.layoutControlItemEventMessage.TextSize = new System.Drawing.Size(157, 13);
            // 
            // SendDataSettingsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layoutControl1);
            this.Name = "SendDataSettingsControl";
            this.Size = new System.Drawing.Size(557, 335);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.textEditEventName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditEventType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textEditEventMessage.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEventName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEventType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEventMessage)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraEditors.TextEdit textEditEventName;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemEventName;
        private DevExpress.XtraEditors.TextEdit textEditEventType;
        private DevExpress.XtraEditors.TextEdit textEditEventMessage;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemEventType;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemEventMessage;
    }
}
