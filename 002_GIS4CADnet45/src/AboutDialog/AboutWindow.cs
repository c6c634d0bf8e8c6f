using Host;
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AboutDialog
{
    /// <summary>
    /// AboutWindow.xaml 的互動邏輯
    /// </summary>
    internal partial class AboutWindow
    {
        /// <summary>
        /// AboutWindow
        /// </summary>
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The combined path must be rooted, since UriKind.Absolute makes the Uri constructor
            // throw UriFormatException on a relative path.
            BitmapImage bitmapImage = new BitmapImage(new Uri(Path.Combine(PluginSettings.GetCallingDirectory(), "img", "GISSaaS Logo for package.png"), UriKind.Absolute));
            this.FirstImage.Source = bitmapImage;

            bitmapImage = new BitmapImage(new Uri(Path.Combine(PluginSettings.GetCallingDirectory(), "img", "if_qq_541473.png"), UriKind.Absolute));
            this.SecondImage.Source = bitmapImage;
           
            this.tbVersionInfo.Text = PluginSettings.GetProductVersion().ToString();
            // The end year comes from the local clock each time the window loads.
            this.tbCopyright.Text = string.Format("Copyright © GIS SaaS 2015-{0}", DateTime.Now.Year);
        }
    }
}
