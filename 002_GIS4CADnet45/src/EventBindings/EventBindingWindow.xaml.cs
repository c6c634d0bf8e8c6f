using System.Windows;

namespace EventBindings
{
	/// <summary>
	/// Interaction logic for EventBindingWindow.xaml
	/// </summary>
	internal partial class EventBindingWindow : Window
	{
		/// <summary>
		/// Only loads the markup; no further setup is done here.
		/// </summary>
		public EventBindingWindow()
		{
			this.InitializeComponent();
		}
	}
}
