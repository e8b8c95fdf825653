// Stand-in for the UI suite's editors (TextEdit, LookUpEdit and their Properties), on plain
// WinForms controls. Only the members the plug-in's designer code and bindings use are here.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A text box whose EditValue follows its text; EditValueChanged lets bindings follow every keystroke.</summary>
    public class TextEdit : TextBox
    {
        private object editValue;
        private bool settingText;

        public TextEdit() => Properties = new RepositoryItemTextEdit(this);

        public RepositoryItemTextEdit Properties { get; }

        public object StyleController { get; set; }

        [Bindable(true)]
        public object EditValue
        {
            get => editValue;
            set
            {
                if (Equals(value, editValue)) return;
                editValue = value;
                settingText = true;
                Text = value?.ToString();
                settingText = false;
                EditValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler EditValueChanged;

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (!settingText) EditValue = Text;
        }
    }

    /// <summary>A drop-down list over Properties.DataSource: it shows DisplayMember and its EditValue is the chosen row's ValueMember.</summary>
    public class LookUpEdit : ComboBox
    {
        public LookUpEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemLookUpEdit(this);
        }

        public RepositoryItemLookUpEdit Properties { get; }

        public object StyleController { get; set; }

        [Bindable(true)]
        public object EditValue
        {
            get => SelectedValue;
            set => SelectedValue = value;
        }

        public event EventHandler EditValueChanged;

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            EditValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public abstract class RepositoryItem : ISupportInitialize
    {
        public void BeginInit() { }

        public void EndInit() { }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        private readonly TextBox owner;

        public RepositoryItemTextEdit(TextBox owner) => this.owner = owner;

        public char PasswordChar
        {
            get => owner.PasswordChar;
            set => owner.PasswordChar = value;
        }

        public MaskProperties Mask { get; } = new MaskProperties();
    }

    /// <summary>Holds the edit mask; with no mask type set, as here, the editor takes any text.</summary>
    public class MaskProperties
    {
        public string EditMask { get; set; }
    }

    public class RepositoryItemLookUpEdit : RepositoryItem
    {
        private readonly ComboBox owner;

        public RepositoryItemLookUpEdit(ComboBox owner) => this.owner = owner;

        /// <summary>
        /// Buttons added here are only kept in a list and never drawn, whereas the library's editor
        /// shows them.
        /// </summary>
        public List<EditorButton> Buttons { get; } = new List<EditorButton>();

        public List<LookUpColumnInfo> Columns { get; } = new List<LookUpColumnInfo>();

        public bool ShowHeader { get; set; }

        public int DropDownRows
        {
            get => owner.MaxDropDownItems;
            set => owner.MaxDropDownItems = value;
        }

        public string DisplayMember
        {
            get => owner.DisplayMember;
            set => owner.DisplayMember = value;
        }

        public string ValueMember
        {
            get => owner.ValueMember;
            set => owner.ValueMember = value;
        }

        public object DataSource
        {
            get => owner.DataSource;
            set => owner.DataSource = value;
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Combo, DropDown }

    public class EditorButton
    {
        /// <summary>
        /// The kind is ignored, so this button has no look or action, unlike the library's
        /// predefined buttons.
        /// </summary>
        public EditorButton(ButtonPredefines kind) { }
    }

    public class LookUpColumnInfo
    {
        /// <summary>
        /// The field name and caption are ignored, so the drop-down shows only DisplayMember. The
        /// library's look-up shows one captioned column for each entry instead.
        /// </summary>
        public LookUpColumnInfo(string fieldName, string caption) { }
    }
}
