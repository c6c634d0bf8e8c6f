/*
 * Password reset dialog. It registers itself in Host.PluginSettings and binds a new
 * PasswordRecovery.PasswordRecoveryViewModel, whose User receives the text of both password boxes.
 */
using System.Windows;

namespace PasswordManagement
{
    // Reset the password with a code e-mailed by the online service (PasswordRecovery.PasswordRecoveryViewModel).
    internal partial class PasswordResetWindow : Window
    {
        public PasswordResetWindow()
        {
            InitializeComponent();
            Host.PluginSettings.AboutWindow = this;
            DataContext = new PasswordRecovery.PasswordRecoveryViewModel();
        }

        /// <summary>
        /// Both boxes are copied on each change, so User holds the current pair whichever box was
        /// edited.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            GISSaaS.Client.Common.UserModel user = ((PasswordRecovery.PasswordRecoveryViewModel)DataContext).User;
            user.Password = txtPassword.Password;
            user.Password2 = txtPassword2.Password;
        }
    }
}
