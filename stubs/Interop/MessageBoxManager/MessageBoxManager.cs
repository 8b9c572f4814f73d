// Stand-in for MessageBoxManager, an outside helper that relabels the buttons of the next
// message boxes (on Windows it hooks user32, which does not exist here). Only the members that
// the program calls. While registered, each message box that Mono draws as a form of its own
// gets the Yes/No/Cancel captions on its buttons when the message loop next goes idle.
namespace System.Windows.Forms
{
    public static class MessageBoxManager
    {
        public static string Yes { get; set; } = "Yes";
        public static string No { get; set; } = "No";
        public static string Cancel { get; set; } = "Cancel";

        public static void Register()
        {
            Application.Idle -= Relabel;
            Application.Idle += Relabel;
        }

        public static void Unregister()
        {
            Application.Idle -= Relabel;
        }

        private static void Relabel(object sender, EventArgs e)
        {
            foreach (Form form in Application.OpenForms)
            {
                if (form.GetType().Name != "MessageBoxForm" || form.Tag != null) continue;
                form.Tag = typeof(MessageBoxManager);
                foreach (Control control in form.Controls)
                {
                    if (!(control is Button button)) continue;
                    if (button.Text == "Yes") button.Text = Yes;
                    else if (button.Text == "No") button.Text = No;
                    else if (button.Text == "Cancel") button.Text = Cancel;
                }
            }
        }
    }
}
