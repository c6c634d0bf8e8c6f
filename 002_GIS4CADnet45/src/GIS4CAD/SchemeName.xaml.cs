/*
 * Modal dialog that asks for a name. The text box gets focus on load, and either clicking the
 * button or releasing Return in the text box sets DialogResult to true and closes the window.
 * Closing it any other way leaves ShowDialog returning false.
 */
using System.Windows;
using System.Windows.Input;

namespace GIS4CAD
{
    /// <summary>
    /// Interaction logic for SchemeName.xaml
    /// </summary>
    internal partial class SchemeName : Window
    {
        public SchemeName()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }


        private void textBox1_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.DialogResult = true;
                this.Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtName.Focus();
        }
    }
}
