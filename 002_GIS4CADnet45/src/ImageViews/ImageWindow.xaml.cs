/*
 * Code-behind for an image window. The constructor loads the XAML, stores this window in
 * Host.PluginSettings.CoordTransWindow, and shows a bitmap read from a relative URI taken from the
 * string resources. Two selection-changed handlers forward to commands on the configuration view
 * model found in the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ImageViews
{
    internal partial class ImageWindow : System.Windows.Window
    {
        public ImageWindow()
        {
            this.InitializeComponent();
            Host.PluginSettings.CoordTransWindow = this;
            BitmapImage image = new BitmapImage(new System.Uri(StringResources.StringResources.GetString(20522), System.UriKind.Relative));
            img.Source = image;
        }

        private void RefreshTargetsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new command is created on each selection change and run with a null parameter.
            ViewModel.CreateRefreshTargetsCommand().Execute(null);
        }

        private void ResetProjectSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewModel.CreateResetProjectCommand().Execute(null);
        }

        /// <summary>
        /// This gives null when the DataContext is unset or of another type, so both handlers rely
        /// on the DataContext being a CoordTransConfigViewModel before any selection changes.
        /// </summary>
        private CoordTransConfiguration.CoordTransConfigViewModel ViewModel
        {
            get { 
                return this.DataContext as CoordTransConfiguration.CoordTransConfigViewModel;
            }
        }
    }
}
