using System.Windows;
using FieldEditing;

namespace FieldInput
{
    // The "new field" dialog of the XData editor: a view of FieldEditorViewModel.
    internal partial class FieldNameWindow : Window
    {
        public FieldNameWindow()
        {
            InitializeComponent();
            DataContext = new FieldEditorViewModel();
        }
    }
}
