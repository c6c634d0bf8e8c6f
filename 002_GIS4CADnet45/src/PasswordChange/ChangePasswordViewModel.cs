/*
 * Backs a password-change dialog. Three bound text properties hold the current password and the
 * new one entered twice, while IsBusy and DialogResult report progress and outcome to the view.
 * Every setter raises a property-changed notification through the toolkit base so bound controls
 * refresh. The command checks the input in a fixed order and stops at the first failure with a
 * message box. Otherwise it hashes both passwords, URL-encodes them into a form body and posts it
 * through ClientCommon. Success sets DialogResult to true, and failure shows the server's message.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Web;
using SimpleMvvmToolkit;
using GISSaaS.Client.Common;
using ViewModelCommands;

namespace PasswordChange
{
    internal class ChangePasswordViewModel : ViewModelBase<ChangePasswordViewModel>
    {
        private string password;
        private string newPassword;
        private string newPassword2;
        private bool isBusy;
        /// <summary>
        /// Stays null until a change succeeds. This class only ever assigns true, never false.
        /// </summary>
        private bool? dialogResult;

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                NotifyPropertyChanged(m => m.Password);
            }
        }

        public string NewPassword
        {
            get { return newPassword; }
            set
            {
                newPassword = value;
                NotifyPropertyChanged(m => m.NewPassword);
            }
        }

        public string NewPassword2
        {
            get { return newPassword2; }
            set
            {
                newPassword2 = value;
                NotifyPropertyChanged(m => m.NewPassword2);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyPropertyChanged(m => m.IsBusy);
            }
        }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                NotifyPropertyChanged(m => m.DialogResult);
            }
        }

        public System.Windows.Input.ICommand ChangePasswordCommand
        {
            get
            {
                // A new command object is built on every read of this property. The lambda awaits
                // nothing, so the post runs inline between the two IsBusy assignments.
                return new ActionCommand(() =>
                {
                    // 全部的检查过程

                    // 非空检查
                    if (string.IsNullOrWhiteSpace(this.Password))
                    {
                        Dialogs.MessageBoxHelper.ShowMessage(Host.PluginSettings.HelpWindow,
                            "密码不能为空，请重新输入", "客户端登陆", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                    }
                    // As with the old password, a value made only of whitespace counts as empty
                    // and is rejected.
                    if (string.IsNullOrWhiteSpace(this.NewPassword))
                    {
                        Dialogs.MessageBoxHelper.ShowMessage(Host.PluginSettings.HelpWindow,
                            "新密码不能为空，请重新输入", "客户端登陆", MessageBoxButton.OK,
                            MessageBoxImage.Asterisk);
                        return;
                    }

                    // The ordinal comparison is case-sensitive and ignores culture, so "abc123"
                    // against "ABC123" is reported as a mismatch. A null NewPassword2 also makes
                    // Equals return false, so an empty confirmation box lands here too.
                    if (!this.NewPassword.Equals(this.NewPassword2, StringComparison.Ordinal))
                    {
                        Dialogs.MessageBoxHelper.ShowMessage(Host.PluginSettings.HelpWindow,
                            "两次输入的新密码不相同，请重新输入", "客户端登陆", MessageBoxButton.OK,
                           MessageBoxImage.Asterisk);
                        return;
                    }

                    // The complexity rule is applied only after both entries match, so it judges
                    // the exact value that will be sent.
                    if (!ClientCommon.PasswordValide(this.NewPassword))
                    {
                        Dialogs.MessageBoxHelper.ShowMessage(Host.PluginSettings.HelpWindow,
                            "密码必须包含至少6位数字和字母", "客户端登陆", MessageBoxButton.OK,
                           MessageBoxImage.Asterisk);
                        return;
                    }

                    IsBusy = true;

                    StringBuilder sb = new StringBuilder();
                    // Each password is hashed first and then URL-encoded, so any reserved
                    // characters in the hash output survive as form data. The body takes the form
                    // oldpsw=…&newpsw=….
                    sb.Append("oldpsw=" + HttpUtility.UrlEncode(Cyh_MD5.HashEncrypt(this.Password)));
                    sb.Append("&newpsw=" + HttpUtility.UrlEncode(Cyh_MD5.HashEncrypt(this.NewPassword)));

                    // The body is posted to ClientContext.PasswordURL together with the product
                    // name and version. Only the success flag and message of the response are read
                    // afterwards.
                    JsonResponse response = ClientCommon.PostDataAndAutoLogin(Host.PluginSettings.HelpWindow,
                        ProductName.GIS4CAD,
                        Host.PluginSettings.GetProductVersion().ToString(),
                        sb.ToString(), ClientContext.PasswordURL, "HasLogined", null);

                    IsBusy = false;
                    if (response.success)
                    {
                        Dialogs.MessageBoxHelper.ShowMessage(Host.PluginSettings.HelpWindow,
                                   "密码重置成功", "客户端登陆", MessageBoxButton.OK,
                                  MessageBoxImage.Asterisk);
                        // The property-changed notification raised here lets the view react to the
                        // successful outcome.
                        this.DialogResult = true;
                    }
                    else
                    {
                        // On failure the fields keep their values and DialogResult is left
                        // untouched, so the user can correct them and run the command again.
                        Dialogs.MessageBoxHelper.ShowMessage(Host.PluginSettings.HelpWindow,
                            response.message, "客户端登陆", MessageBoxButton.OK,
                           MessageBoxImage.Asterisk);
                    }
                });
            }
        }
    }
}
