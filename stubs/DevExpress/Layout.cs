// Stand-in for the UI suite's layout control: it places each item's label and control where the
// designer code puts the item, on plain WinForms controls.
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom) { }
    }
}

namespace DevExpress.XtraLayout
{
    public abstract class BaseLayoutItem : ISupportInitialize
    {
        public string Name { get; set; }
        public string CustomizationFormText { get; set; }
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size TextSize { get; set; }
        public virtual string Text { get; set; }
        public Utils.Padding Padding { get; set; }
        public bool ShowInCustomizationForm { get; set; }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>Places what the item shows inside the given bounds.</summary>
        internal abstract void Arrange(Control host, Rectangle bounds);
    }

    /// <summary>A label of TextSize.Width on the left and the control filling the rest of the item.</summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        private readonly Label label = new Label { AutoEllipsis = true };

        public Control Control { get; set; }

        public override string Text
        {
            get => label.Text;
            set => label.Text = value;
        }

        internal override void Arrange(Control host, Rectangle bounds)
        {
            if (label.Parent != host) host.Controls.Add(label);
            label.Bounds = new Rectangle(bounds.X, bounds.Y, TextSize.Width, bounds.Height);
            Control?.SetBounds(bounds.X + TextSize.Width + 5, bounds.Y + 2, bounds.Width - TextSize.Width - 7, Control.Height);
        }
    }

    public class EmptySpaceItem : BaseLayoutItem
    {
        public bool AllowHotTrack { get; set; }

        internal override void Arrange(Control host, Rectangle bounds) { }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();
        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }
        public bool GroupBordersVisible { get; set; }
        public bool TextVisible { get; set; }

        internal override void Arrange(Control host, Rectangle bounds)
        {
            foreach (BaseLayoutItem item in Items)
            {
                item.Arrange(host, new Rectangle(bounds.Location + (Size)item.Location, item.Size));
            }
        }
    }

    public class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    /// <summary>Lays out the items of its Root group each time it is laid out.</summary>
    public class LayoutControl : Panel, ISupportInitialize
    {
        public LayoutControlGroup Root { get; set; }
        public bool AllowCustomization { get; set; }
        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();

        public void BeginInit() { }

        public void EndInit() => PerformLayout();

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Root?.Arrange(this, ClientRectangle);
        }
    }
}
