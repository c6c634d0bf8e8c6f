/*
 * Password change dialog. It registers itself in Host.PluginSettings and binds a new
 * PasswordChange.ChangePasswordViewModel, which receives the old password and both copies of the
 * new one.
 */
using System.Windows;

namespace PasswordViews
{
    // Change the signed-in user's password with PasswordChange.ChangePasswordViewModel.
    internal partial class ChangePasswordWindow : Window
    {
        public ChangePasswordWindow()
        {
            InitializeComponent();
            Host.PluginSettings.HelpWindow = this;
            DataContext = new PasswordChange.ChangePasswordViewModel();
        }

        /// <summary>
        /// PasswordBox text cannot be bound, so all three boxes are copied on each change. This
        /// keeps the view model in step whichever box was edited.
        /// </summary>
        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordChange.ChangePasswordViewModel viewModel = (PasswordChange.ChangePasswordViewModel)DataContext;
            viewModel.Password = txtPassword.Password;
            viewModel.NewPassword = txtNewPassword.Password;
            viewModel.NewPassword2 = txtNewPassword2.Password;
        }
    }
}
