using System.Windows.Forms;

namespace ListBoxWithToolTip
{
    /// <summary>
    /// Checked list box that shows the tooltip of the item under the mouse.
    /// </summary>
    public class ToolTipListBox : CheckedListBox
    {
        private readonly ToolTip itemToolTip = new ToolTip();
        private int lastIndex = -1;

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            int index = IndexFromPoint(e.Location);
            if (index == lastIndex) return;
            lastIndex = index;
            // Only items that carry a tooltip show one; any other item hides it.
            ListBoxItem item = index >= 0 && index < Items.Count ? Items[index] as ListBoxItem : null;
            if (item != null && !string.IsNullOrEmpty(item.ToolTip)) itemToolTip.SetToolTip(this, item.ToolTip);
            else itemToolTip.SetToolTip(this, null);
        }

        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            lastIndex = -1;
            itemToolTip.SetToolTip(this, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) itemToolTip.Dispose();
            base.Dispose(disposing);
        }
    }
}
