using System.Windows;

namespace UserAccount
{
    // The signed-in user's account: member level, VIP expiry, password change, logout and VIP purchase (AccountViewModel).
    internal partial class AccountWindow : Window
    {
        public AccountWindow()
        {
            InitializeComponent();
            Host.PluginSettings.ErrorWindow = this;
            DataContext = new AccountViewModel();
        }
    }
}
