namespace ListBoxWithToolTip
{
    /// <summary>
    /// Item of a ToolTipListBox: the text shown in the list and the tooltip shown over it.
    /// </summary>
    public class ListBoxItem
    {
        public ListBoxItem(string displayText, string toolTip)
        {
            DisplayText = displayText;
            ToolTip = toolTip;
        }

        public string DisplayText { get; set; }

        public string ToolTip { get; set; }

        public override string ToString()
        {
            return DisplayText;
        }
    }
}
