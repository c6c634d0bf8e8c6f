using System.Windows;

namespace OptionSelection
{
	/// <summary>
	/// Interaction logic for OptionListWindow.xaml
	/// </summary>
	internal partial class OptionListWindow : Window
	{
		/// <summary>
		/// Only loads the window's XAML content; no further setup here.
		/// </summary>
		public OptionListWindow()
		{
			this.InitializeComponent();
		}
	}
}
