/*
 * Sign-in dialog of the online service. It registers itself in Host.PluginSettings, binds a new
 * Login.LoginViewModel as its data context, and opens registration from here.
 */
using System.Windows;

namespace LoginViews
{
    // Sign-in to the online service with Login.LoginViewModel; links to registration and password reset.
    internal partial class LoginWindow : Window
    {
        public LoginWindow()
        {
            InitializeComponent();
            Host.PluginSettings.SettingsWindow = this;
            DataContext = new Login.LoginViewModel();
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound, so each change is copied into the view
        /// model's User by hand.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((Login.LoginViewModel)DataContext).User.Password = txtPassword.Password;
        }

        private void RegisterClick(object sender, RoutedEventArgs e)
        {
            new UserRegistration.RegistrationWindow { Owner = this }.ShowDialog();
        }
    }
}
