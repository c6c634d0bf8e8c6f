using System.Windows;

namespace LayerTextImport
{
    // The label dialog: a view of LayerFieldPicker.LayerFieldViewModel.
    internal partial class LayerFieldWindow : Window
    {
        /// <summary>
        /// LayerTextDialog.ShowLayerDialog sets its DataContext before showing it.
        /// </summary>
        public LayerFieldWindow()
        {
            InitializeComponent();
        }
    }
}
