/*
 * Runs a user-registration form behind a WPF view. The two command properties wrap SendValideCode
 * and Register. SendValideCode checks the email, then posts a request to ClientContext.UserURL to
 * have a code emailed. Register checks every field in turn and stops at the first failure with a
 * message box. It then hashes the password, posts the form, and on success sets DialogResult to
 * true. Both posts set BusyContent and IsBusy around the blocking PostData call, and
 * IsSendValideEnabled gates repeat code requests.
 */
using System;
using System.Windows;
using GISSaaS.Client.Common;
using SimpleMvvmToolkit;
using System.Web;
using System.Windows.Input;
using System.Text;
using Dialogs;
using Host;
using ViewModelCommands;
namespace UserRegistration
{
    /// <summary>
    /// Every property setter raises a change notification through the toolkit base class, so bound
    /// controls refresh whenever the commands change state.
    /// </summary>
    class RegistrationViewModel : ViewModelBase<RegistrationViewModel>
    {
        private UserModel _User;
        /// <summary>
        /// Starts true so the send-code button is usable when the form opens; it is cleared once a
        /// code request goes out.
        /// </summary>
        private bool _IsSendValideEnabled = true;
        /// <summary>
        /// Nullable so it can stay null until a registration succeeds; only Register sets it, and
        /// only to true.
        /// </summary>
        private bool? _DialogResult;
        private bool _IsBusy = false;
        private string _BusyContent = "信息正在提交中...请耐心等待...";

        public RegistrationViewModel()
        {
            // Created up front so both commands can read User fields without a null check on User
            // itself.
            this.User = new UserModel();
        }

        #region " Public Properties "
        public UserModel User
        {
            get { return _User; }
            set
            {
                _User = value;
                base.NotifyPropertyChanged(vm => vm.User);
            }
        }

        public bool IsSendValideEnabled
        {
            get { return _IsSendValideEnabled; }
            set
            {
                _IsSendValideEnabled = value;
                base.NotifyPropertyChanged(vm => vm.IsSendValideEnabled);
            }
        }

        public bool? DialogResult
        {
            get { return _DialogResult; }
            set
            {
                _DialogResult = value;
                base.NotifyPropertyChanged(vm => vm.DialogResult);
            }
        }

        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                _IsBusy = value;
                base.NotifyPropertyChanged(vm => vm.IsBusy);
            }
        }

        public string BusyContent
        {
            get { return _BusyContent; }
            set
            {
                _BusyContent = value;
                base.NotifyPropertyChanged(vm => vm.BusyContent);
            }
        }
        #endregion

        #region " Commands "
        public ICommand SendValideCodeCommand
        {
            // Each read returns a fresh ActionCommand wrapping the method; the command holds no
            // state of its own.
            get { return new ActionCommand(SendValideCode); }
        }

        public ICommand RegisterCommand
        {
            get { return new ActionCommand(Register); }
        }
        #endregion

        #region " Private Methods "
        private void SendValideCode()
        {
            // 发送验证码
            if (string.IsNullOrWhiteSpace(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "电子邮箱不能为空", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (!ClientCommon.IsEmail(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "电子邮箱格式不正确", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // BusyContent is set before IsBusy so the busy indicator shows this message rather
            // than the previous one.
            BusyContent = "正在发送验证码...请稍后...";
            IsBusy = true;
            // Disabled before posting so the user cannot fire a second code request while this one
            // is pending.
            IsSendValideEnabled = false;
            // 可以发送验证码到邮箱了
            StringBuilder strSB = new StringBuilder();// 拼凑Url请求字符串
            strSB.Append("DealType=send_valide_code_by_email&email=" + HttpUtility.UrlEncode(User.Email));
            JsonResponse jsonRes = ClientCommon.PostData(strSB.ToString(), ClientContext.UserURL, "SendValideCode");
            // Cleared as soon as PostData returns, whatever the outcome.
            IsBusy = false;
            // On success the send button stays disabled, so the user cannot request another code
            // from this form.
            if (jsonRes.success)
            {
                string message = "验证码已成功发送到邮箱,请稍后($=$)...";
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, message, ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, jsonRes.message, ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Re-enabled only on failure, so the user can retry the request.
                IsSendValideEnabled = true;
            }
        }

        /// <summary>
        /// The checks run in a fixed order (name, email, code, password format, confirmation), and
        /// only the first failing check is reported.
        /// </summary>
        private void Register()
        {
            // 客户验证
            if (string.IsNullOrWhiteSpace(User.UserName))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "用户名不能为空", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "电子邮箱不能为空", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            else if (!ClientCommon.IsEmail(User.Email))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "电子邮箱格式不正确", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }


            if (string.IsNullOrWhiteSpace(User.ValideCode))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "验证码不能为空", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (string.IsNullOrWhiteSpace(User.Password))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "密码不能为空", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            if (!ClientCommon.PasswordValide(User.Password))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "密码格式不正确,长度不能小于6个字符,由字母和数字组成", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // Password is known to be non-blank here, so calling Equals on it is safe. A null
            // Password2 fails the exact ordinal comparison and shows the mismatch message.
            if (!User.Password.Equals(User.Password2, StringComparison.Ordinal))
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "两次密码输入不一致,请重新输入", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            BusyContent = "正在创建用户...请稍后...";
            IsBusy = true;
            // 提交用户数据保存
            string sPass = Pellatix_MD5.HashEncrypt(User.Password);
            StringBuilder strSB = new StringBuilder();// 拼凑Url请求字符串
            strSB.Append("DealType=save_user&userName=" + HttpUtility.UrlEncode(User.UserName));
            // Company is never checked, so an empty or null value is sent as an empty parameter.
            strSB.Append("&company=" + HttpUtility.UrlEncode(User.Company));
            strSB.Append("&email=" + HttpUtility.UrlEncode(User.Email));
            strSB.Append("&password=" + HttpUtility.UrlEncode(sPass));
            strSB.Append("&valideCode=" + HttpUtility.UrlEncode(User.ValideCode));
            JsonResponse jsonRes = ClientCommon.PostData(strSB.ToString(), ClientContext.UserURL, "Register");
            IsBusy = false;
            if (jsonRes.success)
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, "用户保存成功,请返回登录", ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // Success is reported to the view through the bound DialogResult property.
                DialogResult = true;
            }
            else
            {
                MessageBoxHelper.ShowMessage(PluginSettings.ProgressWindow, jsonRes.message, ClientContext.MapName, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // A failed registration re-enables code sending, so the user can request a new
                // code if the old one was rejected.
                IsSendValideEnabled = true;
            }
        }


        #endregion
    }
}
