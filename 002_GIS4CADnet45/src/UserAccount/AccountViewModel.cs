/*
 * Backs an account dialog: the loaded command decides whether the recharge button shows and
 * fetches the current user, turning its expiry date into display text. Change-password and
 * recharge each open a modal window owned by PluginSettings.ErrorWindow, and recharge fetches the
 * user again once its window closes. Logout ends the server session, clears local credentials and
 * reports true through DialogResult. Every property setter raises a change notification so bound
 * views update.
 */
using GalaSoft.MvvmLight.Command;
using GISSaaS.Client.Common;
using Host;
using NoticeViews;
using PasswordViews;
using SimpleMvvmToolkit;
using System;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ViewModelCommands;

namespace UserAccount
{
    internal class AccountViewModel : ViewModelBase<AccountViewModel>
    {
        /// <summary>
        /// Starts with the default level text and an empty UserModel so bindings have values before
        /// the user is fetched.
        /// </summary>
        public AccountViewModel()
        {
            this._MemberLevel = "免费版";
            this.User = new UserModel();          
        }

        private UserModel _User;
        public UserModel User { get { return this._User; } set { _User = value; this.NotifyPropertyChanged(o => o.User); } }

        private string _MemberLevel;
        public string MemberLevel { get { return this._MemberLevel; } set { _MemberLevel = value; this.NotifyPropertyChanged(o => o.MemberLevel); } }

        private string _VIPExpireDate;
        public string VIPExpireDate { get { return this._VIPExpireDate; } set { _VIPExpireDate = value; this.NotifyPropertyChanged(o => o.VIPExpireDate); } }

        private Visibility _IsRechargeButtonVisibility;
        public Visibility IsRechargeButtonVisibility { get { return this._IsRechargeButtonVisibility; } set { this._IsRechargeButtonVisibility = value; this.NotifyPropertyChanged(o => o.IsRechargeButtonVisibility); } }

        private bool? _DialogResult;
        public bool? DialogResult { get { return this._DialogResult; } set { _DialogResult = value; NotifyPropertyChanged(o => o.DialogResult); } }

        /// <summary>
        /// Each get builds a new command instance, and its action runs when the view fires it on
        /// load.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    if (PluginSettings.IsVisibleByDefault)
                    {
                        this.IsRechargeButtonVisibility = Visibility.Visible;
                    }
                    else
                    {
                        this.IsRechargeButtonVisibility = Visibility.Collapsed;
                    }
                    UserInfo();
                });
            }
        }

        /// <summary>
        /// Replaces User with the fetched model; when that model is null or has no expiry date,
        /// VIPExpireDate keeps its previous value.
        /// </summary>
        private void UserInfo()
        {
            this.User = ClientCommon.GetUser(PluginSettings.ErrorWindow, ProductName.GIS4CAD, PluginSettings.GetProductVersion().ToString());
            if (this.User != null)
            {
                if (this.User.GIS4CADVIPExpireDate != null)
                {
                    this.VIPExpireDate = this.User.GIS4CADVIPExpireDate.Value.Date.ToString("");
                    // Compares dates only, so an expiry dated today still counts as current; local
                    // time is used only when the server time call yields null.
                    if (this.User.GIS4CADVIPExpireDate.Value.Date >= (ClientCommon.GetServerTime() ?? DateTime.Now).Date)
                    {
                        this.VIPExpireDate += "（尊享）";
                    }
                    else
                    {
                        this.MemberLevel = "免费版";
                    }
                }
            }
        }

        public ICommand ChangePasswordCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    ChangePasswordWindow FrmChangePasswordView = new ChangePasswordWindow();
                    FrmChangePasswordView.Owner = PluginSettings.ErrorWindow;
                    FrmChangePasswordView.ShowDialog();
                });
            }
        }

        /// <summary>
        /// Order matters here: the logout post runs while TokenID is still set, and only then is
        /// the token cleared. The new default user keeps only the previous email and drops the
        /// password.
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    // Sends an empty body to the logout endpoint.
                    ClientCommon.PostDataAddToken(new StringBuilder().ToString(), ClientContext.LogoutURL, null);
                    ClientContext.TokenID = null;
                    UserModel.Default = new UserModel() { Email = UserModel.Default.Email, Password = null };
                    if (PluginSettings.RibbonButton != null)
                    {
                        // Only runs when a ribbon button is registered, so logout still works
                        // without one.
                        PluginSettings.RibbonButton.Text = "未登录";
                    }

                    DialogResult = true;
                });
            }
        }

        /// <summary>
        /// Calling UserInfo after ShowDialog returns means any change to the account's expiry shows
        /// as soon as the modal window closes.
        /// </summary>
        public ICommand RechargeCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    NoticeWindow FrmNoticeWindow = new NoticeWindow();
                    FrmNoticeWindow.Owner = PluginSettings.ErrorWindow;
                    FrmNoticeWindow.ShowDialog();

                    UserInfo();
                });
            }
        }
    }
}
