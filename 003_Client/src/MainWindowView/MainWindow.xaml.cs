/*
 * Code-behind for the main window, whose constructor only loads its XAML content.
 */
using System.Windows;

namespace MainWindowView;

internal partial class MainWindow : Window
{
#region Constructors
    public MainWindow()
    {
        InitializeComponent();
    }
#endregion
}
