/*
 * Registration dialog. It registers itself in Host.PluginSettings and binds a new
 * RegistrationViewModel, whose User receives the text of both password boxes.
 */
using System.Windows;

namespace UserRegistration
{
    // Create an account of the online service with RegistrationViewModel.
    internal partial class RegistrationWindow : Window
    {
        public RegistrationWindow()
        {
            InitializeComponent();
            Host.PluginSettings.ProgressWindow = this;
            DataContext = new RegistrationViewModel();
        }

        /// <summary>
        /// PasswordBox text cannot be bound, so both boxes are copied on each change and User holds
        /// the current pair whichever box was edited.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            GISSaaS.Client.Common.UserModel user = ((RegistrationViewModel)DataContext).User;
            user.Password = txtPassword.Password;
            user.Password2 = txtPassword2.Password;
        }
    }
}
