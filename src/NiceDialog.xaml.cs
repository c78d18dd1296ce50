/*
 * Shows a modal WPF message window: the static Show fills the title, message, subtitle, icon and
 * button captions, blocks in ShowDialog, and reports whether the OK handler closed it.
 */
using System.Windows;

namespace AdShield
{
    public partial class NiceDialog : Window
    {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the window any other way reads as cancel.
        /// </summary>
        public bool ResultOk { get; private set; } = false;

        public NiceDialog()
        {
            InitializeComponent();
        }

        public static bool Show(
            Window? owner,
            string title,
            string message,
            string okText = "Tamam",
            string? cancelText = null,
            string? subtitle = null,
            string icon = "!")
        {
            var dlg = new NiceDialog();
            dlg.Owner = owner;

            dlg.txtTitle.Text = title ?? "";
            dlg.txtMessage.Text = message ?? "";
            dlg.txtSubtitle.Text = subtitle ?? "";
            dlg.txtIcon.Text = icon ?? "!";

            dlg.btnOk.Content = okText ?? "Tamam";

            // Null, empty or whitespace cancel text hides that button, leaving a single-button
            // alert.
            if (string.IsNullOrWhiteSpace(cancelText))
            {
                dlg.btnCancel.Visibility = Visibility.Collapsed;
            }
            else
            {
                dlg.btnCancel.Visibility = Visibility.Visible;
                dlg.btnCancel.Content = cancelText;
            }

            // Returns only after a click handler or the user closes the window.
            dlg.ShowDialog();
            return dlg.ResultOk;
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            ResultOk = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            ResultOk = false;
            Close();
        }
    }
}
