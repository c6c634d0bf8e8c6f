using System.Windows;

namespace InputFormatPicker
{
    // The "choose input format" dialog of GISIMPORT: a view of InputFormatViewModel.
    internal partial class InputFormatWindow : Window
    {
        /// <summary>
        /// No logic here beyond loading the XAML.
        /// </summary>
        public InputFormatWindow()
        {
            InitializeComponent();
        }
    }
}
