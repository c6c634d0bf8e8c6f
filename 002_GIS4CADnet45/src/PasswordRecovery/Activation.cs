/*
 * Drives a two-step password reset dialog. SendValideCode posts the email to
 * ClientContext.PasswordURL under the SendCode action so the server can send a code. Confirm then
 * posts the email, the hashed new password and that code under ResetPassword. Both steps validate
 * input locally first and stop at the first failed check, with a prompt owned by
 * PluginSettings.AboutWindow. IsBusy and BusyContent drive a busy indicator around each
 * synchronous post, IsSendValideEnabled gates the send button, and a successful Confirm sets
 * DialogResult to true so a bound view can close.
 */
namespace PasswordRecovery {
    using System;
    using GalaSoft.MvvmLight.Messaging;
    using GISSaaS.Client.Common;
    using SimpleMvvmToolkit;
    using System.Windows.Input;
    using System.Windows;
    using GalaSoft.MvvmLight.Command;
    using System.Text;
    using System.Web;
    using Dialogs;
    using Host;
    using ViewModelCommands;

    internal class PasswordRecoveryViewModel : SimpleMvvmToolkit.ViewModelBase<PasswordRecoveryViewModel>
    {
        public PasswordRecoveryViewModel()
        {
            User = new UserModel();
        }

        private UserModel _User;
        public UserModel User
        {
            get { return _User; }
            set { _User = value; NotifyPropertyChanged(m => m.User); }
        }

        /// <summary>
        /// Starts true so the send button is usable when the dialog opens.
        /// </summary>
        private bool _IsSendValideEnabled = true;
        public bool IsSendValideEnabled
        {
            get { return _IsSendValideEnabled; }
            set { _IsSendValideEnabled = value; NotifyPropertyChanged(m => m.IsSendValideEnabled); }
        }

        private bool? _DialogResult;
        public bool? DialogResult
        {
            get { return _DialogResult; }
            set { _DialogResult = value; NotifyPropertyChanged(m => m.DialogResult); }
        }

        private bool _IsBusy;
        public bool IsBusy
        {
            get { return _IsBusy; }
            set { _IsBusy = value; NotifyPropertyChanged(m => m.IsBusy); }
        }

        /// <summary>
        /// Default busy text; each action overwrites it before setting IsBusy, so the indicator
        /// names the running step.
        /// </summary>
        private string _BusyContent = "请稍候...";
        public string BusyContent
        {
            get { return _BusyContent; }
            set { _BusyContent = value; NotifyPropertyChanged(m => m.BusyContent); }
        }

        /// <summary>
        /// A fresh ActionCommand is returned on every read of this property.
        /// </summary>
        public ICommand SendValideCodeCommand { get { return new ActionCommand(SendValideCode); } }
        private void SendValideCode()
        {
            // A code is requested only for an email that is present and passes
            // ClientCommon.IsEmail.
            if (string.IsNullOrWhiteSpace(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入邮箱地址", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!ClientCommon.IsEmail(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入正确的邮箱地址", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            BusyContent = "正在发送激活码...";
            IsBusy = true;
            // Disabled before posting and re-enabled only on failure, so after a successful send
            // the button stays off for the rest of the dialog.
            IsSendValideEnabled = false;
            StringBuilder param = new StringBuilder();
            param.Append("Email=" + HttpUtility.UrlEncode(User.Email));
            JsonResponse result = ClientCommon.PostData(param.ToString(), ClientContext.PasswordURL, "SendCode");
            IsBusy = false;
            if (result.success)
            {
                string message = "激活码已发送，请注意查收";
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, message, "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, result.message, "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                IsSendValideEnabled = true;
            }
        }

        public ICommand ConfirmCommand { get { return new ActionCommand(Confirm); } }
        private void Confirm()
        {
            // The checks run in this order: email present, email format, code present, password
            // present, password format via ClientCommon.PasswordValide, then confirmation match.
            // The first failure shows its prompt and stops before any post.
            if (string.IsNullOrWhiteSpace(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入邮箱地址", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!ClientCommon.IsEmail(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入正确的邮箱地址", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(User.ValideCode))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入激活码", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (string.IsNullOrWhiteSpace(User.Password))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入密码", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            if (!ClientCommon.PasswordValide(User.Password))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "请输入6-20位的字符或数字作为密码", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Ordinal comparison, so any difference in case or characters between Password and
            // Password2 counts as a mismatch.
            if (!User.Password.Equals(User.Password2, StringComparison.Ordinal))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "密码和确认密码不一致", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            BusyContent = "正在激活...";
            IsBusy = true;
            // Only the hashed password is sent; it is URL-encoded like the other fields.
            string password = Cyh_MD5.HashEncrypt(User.Password);
            StringBuilder param = new StringBuilder();
            param.Append("Email=" + HttpUtility.UrlEncode(User.Email));
            // The fields are joined with & into one body in a fixed order: Email, then Password,
            // then ValideCode.
            param.Append("&Password=" + HttpUtility.UrlEncode(password));
            param.Append("&ValideCode=" + HttpUtility.UrlEncode(User.ValideCode));
            JsonResponse result = ClientCommon.PostData(param.ToString(), ClientContext.PasswordURL, "ResetPassword");
            IsBusy = false;
            if (result.success)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, "激活成功", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);

                // Setting DialogResult after the success prompt lets a bound view close the
                // dialog.
                DialogResult = true;
            }
            else
            {
                MessageBoxHelper.ShowMessage(PluginSettings.AboutWindow, result.message, "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
                // Re-enables sending so the user can request a new code after a failed reset.
                IsSendValideEnabled = true;
            }
        }
    }
}
