/*
 * WPF main window whose constructor just loads its XAML-defined content.
 */
using System.Windows;

namespace AdShield
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
