using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Threading;
using DatabaseConnection;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GISSaaS.Client.Common;
using Host;
using Telerik.Windows.Controls;

namespace ServerLogin
{
	internal class LoginWindow : Window, IComponentConnector
	{
		internal EventToCommand LoginTrigger;

		internal RadBusyIndicator BusyIndicator;

		internal ComboBox IpComboBox;

		internal TextBox txtPort;

		internal ComboBox cbxUserName;

		internal TextBlock txtPasswordTip;

		internal PasswordBox txtPassword;

		internal TextBlock tbLogin;

		private bool _contentLoaded;

		public LoginWindow()
		{
			this.InitializeComponent();
			PluginSettings.ConnectionWindow = this;
			base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.FocusIpComboBox));
			Messenger.Default.Register<string>(this, Messages.UpdatePWDEvent, new Action<string>(this.MessageReceivedHandler), false);
		}

		private void OnhyperNavigate(object sender, RequestNavigateEventArgs e)
		{
			this.Data.CreateTestCommand().Execute(null);
		}

		private void HandlerIPInputCharacters(object sender, TextCompositionEventArgs e)
		{
			e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
		}

		private void HandlerFormClose(object sender, EventArgs e)
		{
			Messenger.Default.Unregister<string>(this, Messages.UpdatePWDEvent);
		}

		private void pb_PasswordChanged(object sender, RoutedEventArgs e)
		{
			if (this.txtPassword.Password == string.Empty)
			{
				this.txtPasswordTip.Text = LocalizationUtility.EnterText;
			}
			else
			{
				this.txtPasswordTip.Text = string.Empty;
			}
			this.Data.Password = this.txtPassword.Password;
		}

		private ConnectionViewModel Data
		{
			get
			{
				return base.DataContext as ConnectionViewModel;
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		public void InitializeComponent()
		{
			if (!this._contentLoaded)
			{
				this._contentLoaded = true;
				Uri resourceLocator = new Uri("/GIS4CAD;component/ldapsettingwindow.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[DebuggerNonUserCode]
		internal Delegate CreateEventDelegate(Type delegateType, string handler)
		{
			return Delegate.CreateDelegate(delegateType, this, handler);
		}

		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DebuggerNonUserCode]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
				case 1:
					((LoginWindow)target).Closed += this.HandlerFormClose;
					break;
				case 2:
					this.LoginTrigger = (EventToCommand)target;
					break;
				case 3:
					this.BusyIndicator = (RadBusyIndicator)target;
					break;
				case 4:
					this.IpComboBox = (ComboBox)target;
					break;
				case 5:
					this.txtPort = (TextBox)target;
					this.txtPort.PreviewTextInput += this.HandlerIPInputCharacters;
					break;
				case 6:
					this.cbxUserName = (ComboBox)target;
					break;
				case 7:
					this.txtPasswordTip = (TextBlock)target;
					break;
				case 8:
					this.txtPassword = (PasswordBox)target;
					this.txtPassword.PasswordChanged += this.pb_PasswordChanged;
					break;
				case 9:
					((Hyperlink)target).RequestNavigate += this.OnhyperNavigate;
					break;
				case 10:
					this.tbLogin = (TextBlock)target;
					break;
				default:
					this._contentLoaded = true;
					break;
			}
		}

		private void FocusIpComboBox()
		{
			Keyboard.Focus(this.IpComboBox);
		}

		private void MessageReceivedHandler(string param)
		{
			Thread.Sleep(1);
			base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => this.txtPassword.Password = param));
		}
	}
}
