using System.Windows;

namespace SettingsViews
{
    // The settings dialog of GISOPTION: a view of SettingsViewModel.
    internal partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();
        }
    }
}
