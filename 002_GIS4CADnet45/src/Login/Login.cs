/*
 * Backs a login dialog. The view model holds the entered user, checks the email and password
 * locally, confirms the server can be reached, then calls ClientCommon.Login with the hashed
 * password and product details. On success it stores the returned token in ClientContext.TokenID,
 * saves the email and hashed password as UserModel.Default, and sets DialogResult to true so a
 * bound view can close. On failure it clears the saved password and shows the server's message.
 */
namespace Login {
    using GalaSoft.MvvmLight.Messaging;
    using GISSaaS.Client.Common;
    using SimpleMvvmToolkit;
    using System.Windows.Input;
    using System.Windows;
    using GalaSoft.MvvmLight.Command;
    using CadTools;
    using Dialogs;
    using Host;
    using PasswordManagement;
    using ViewModelCommands;

    internal class LoginViewModel : SimpleMvvmToolkit.ViewModelBase<LoginViewModel>
    {
        private UserModel _User;
        public UserModel User
        {
            get { return _User; }
            set { _User = value; NotifyPropertyChanged(m => m.User); }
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

        public ICommand ResetPasswordCommand
        {
            get
            {
                // A new command is built on each read, and the reset window opens modally with the
                // settings window as its owner.
                return new RelayCommand(() => new PasswordResetWindow { Owner = PluginSettings.SettingsWindow }.ShowDialog());
            }
        }

        public LoginViewModel()
        {
            User = new UserModel();
            // Prefills only the email from the last saved login; the saved password is not copied
            // into the form.
            if (!string.IsNullOrWhiteSpace(UserModel.Default.Email))
            {
                User.Email = UserModel.Default.Email;
            }
        }

		/// <summary>
		/// login
		/// </summary>
        public ICommand LoginCommand { get { return new ActionCommand(DoLogin); } }
		private void DoLogin()
		{
			// The checks run in order and stop at the first failure, each with its own prompt, so
			// no network call happens until a well-formed email and a password are both present.
			if (string.IsNullOrWhiteSpace(User.Email))
			{
				MessageBoxHelper.ShowMessage(PluginSettings.SettingsWindow, "请输入邮箱", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			if (!ClientCommon.IsEmail(User.Email))
			{
				MessageBoxHelper.ShowMessage(PluginSettings.SettingsWindow, "请输入正确的邮箱地址", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			if (string.IsNullOrWhiteSpace(User.Password))
			{
				MessageBoxHelper.ShowMessage(PluginSettings.SettingsWindow, "请输入密码", "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}

			// The online check's result is also kept in PluginSettings.IsAutoLoad, so a failed
			// check leaves that flag false as well as aborting the login.
			PluginSettings.IsAutoLoad = ClientCommon.CheckOnline(PluginSettings.DisplayName);
			if (!PluginSettings.IsAutoLoad)
			{
				MessageBoxHelper.ShowMessage(PluginSettings.SettingsWindow, "不能连接到服务器，请检查网络", null, MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}


			IsBusy = true;
			// The hashed form, not the typed password, is sent to the server and later saved in
			// UserModel.Default.
			string password = Cyh_MD5.HashEncrypt(User.Password);
			JsonResponse result = ClientCommon.Login(User.Email, password, ProductName.GIS2CAD, PluginSettings.GetProductVersion().ToString(), AcadHelpers.GetProductCode());
			IsBusy = false;
			if (result.success)
			{
				// On success, result.data carries the session token, which is stored as text for
				// later requests.
				ClientContext.TokenID = result.data.ToString();
				UserModel.Default = new UserModel
				{
					Email = User.Email,
					Password = password
				};
				DialogResult = true;
			}
			else
			{
				// Keeps the previously saved email rather than the one just typed, and drops the
				// saved password.
				UserModel.Default = new UserModel
				{
					Email = UserModel.Default.Email,
					Password = null
				};
				MessageBoxHelper.ShowMessage(PluginSettings.SettingsWindow, result.message, "系统提示", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

        /// <summary>
        /// Keyboard "Enter" Event
        /// </summary>
        public ICommand KeyDownCommand
        {
            get
            {
				return new RelayCommand<System.Windows.Input.KeyEventArgs>(OnKeyDown);
            }
        }
        private void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                // Enter is routed through LoginCommand so it gets exactly the same validation and
                // server call as the button.
                LoginCommand.Execute(null);
            }
        }
    }
}
