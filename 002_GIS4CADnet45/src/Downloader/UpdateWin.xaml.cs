/*
 * Downloads one file from a URL in a progress window and then acts on it according to the file
 * extension it was given. WindowLoaded hides the error grid and starts an asynchronous WebClient
 * download. Progress events drive the progress bar. The completion handler writes the bytes to a
 * temp file, then starts .exe and .msi files or extracts .zip files, and closes the window. The
 * Cancel button only requests cancellation, so the completion handler still runs and closes the
 * window.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Dialogs;
using GISSaaS.Client.Common;

namespace Downloader
{
    /// <summary>
    /// Interaction logic for UpdateWin.xaml
    /// </summary>
    internal partial class DownloadWindow : Window
    {
        /// <summary>
        /// Null until WindowLoaded creates it, which is why btnCancel_Click checks it.
        /// </summary>
        WebClient _client = null;

        string _url = string.Empty;
        string _fileExtend;
        string _extractDir;

        /// <summary>
        /// fileExtend sets both the temp file's extension and what is done after download;
        /// extractDir is read only for ".zip", with null or empty meaning the default folder.
        /// </summary>
        public DownloadWindow(string url, string fileExtend = ".exe", string extractDir = null)
        {
            InitializeComponent();
            _url = url;
            _fileExtend = fileExtend;
            _extractDir = extractDir;
        }

        public string GetStatusMessage()
        {
            return this.tblMessage.Text;
        }

        public void SetStatusMessage(string value)
        {
            this.tblMessage.Text = value;
        }

        /// <summary>
        /// Only true changes anything: the progress grid gets a top margin of 8 and a bottom margin
        /// of 25, and the message moves to the top.
        /// </summary>
        public void ApplyCompactLayout(bool value)
        {
            if (value == true)
            {
                this.grdProgressBar.Margin = new Thickness(this.grdProgressBar.Margin.Left, 8, this.grdProgressBar.Margin.Right, 25);
                this.btnCancel.Margin = new Thickness(this.btnCancel.Margin.Left, this.btnCancel.Margin.Top, this.btnCancel.Margin.Right, 5);
                this.tblMessage.VerticalAlignment = VerticalAlignment.Top;
                this.tblMessage.Margin = new Thickness(this.tblMessage.Margin.Left, 5, this.tblMessage.Margin.Right, this.tblMessage.Margin.Bottom);
            }
        }

        /// <summary>
        /// Looks the grid up by name in the visual tree, so it finds nothing until the tree is
        /// built; a missing grid is silently ignored.
        /// </summary>
        private void HideGrid()
        {
            Grid grdError = GetDescendants<Grid>(this).FirstOrDefault(elem => elem.Name == "grdError");
            if (null != grdError)
            {
                grdError.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Lazy depth-first walk that yields a matching child before its own descendants and keeps
        /// descending through children of other types.
        /// </summary>
        private static IEnumerable<T> GetDescendants<T>(DependencyObject parent) where T : DependencyObject
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                T match = child as T;
                if (match != null)
                {
                    yield return match;
                }
                foreach (T descendant in GetDescendants<T>(child))
                {
                    yield return descendant;
                }
            }
        }

        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            HideGrid();

            // Handlers are attached before DownloadDataAsync starts, so no progress or completion
            // event can be missed.
            _client = new WebClient();
            _client.DownloadDataCompleted += _client_DownloadDataCompleted;
            _client.DownloadProgressChanged += _client_DownloadProgressChanged;
            _client.DownloadDataAsync(new Uri(_url));
        }

        private void _client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            try
            {
                // A cancelled download writes and starts nothing and falls straight through to
                // Close.
                if (e.Cancelled == false)
                {
                    string path = ClientCommon.GetTempFilePath(_fileExtend);
                    // Reading Result throws if the download failed, so a network error ends up in
                    // the message box below.
                    byte[] data = e.Result;
                    BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.OpenOrCreate));
                    writer.Write(data);
                    writer.Flush();
                    writer.Close();

                    if (File.Exists(path) == true)
                    {
                        // Extensions are compared ignoring case, so ".EXE" also starts the file;
                        // any other extension is saved but not used.
                        if (_fileExtend.Equals(".exe", StringComparison.OrdinalIgnoreCase) || _fileExtend.Equals(".msi", StringComparison.OrdinalIgnoreCase))
                        {
                            System.Diagnostics.Process.Start(path);
                        }
                        else if (_fileExtend.Equals(".zip", StringComparison.OrdinalIgnoreCase))
                        {
                            if (string.IsNullOrEmpty(_extractDir))
                            {
                                // The default is stored in the field, so it becomes the folder
                                // used for this extraction.
                                _extractDir = AppDomain.CurrentDomain.BaseDirectory + "\\preassembly";
                            }
                            FastZip fastZip = new FastZip();
                            bool restoreDateTime = false;
                            // Null filters extract every entry, Overwrite.Always replaces existing
                            // files, and restoreDateTime false leaves extracted files with the
                            // extraction time.
                            fastZip.ExtractZip(path, _extractDir, FastZip.Overwrite.Always, null, null, null, restoreDateTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Shown with this window as owner, before it closes.
                MessageBoxHelper.ShowMessage(this, ex.Message, null, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }

            // Reached on success, cancellation and error alike.
            this.Close();
        }

        private void _client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Maximum is reset on each event from the reported total.
            this.pbDownload.Maximum = e.TotalBytesToReceive;
            this.pbDownload.Value = e.BytesReceived;
        }

        /// <summary>
        /// Cancellation is asynchronous: the completion handler later runs with Cancelled true and
        /// closes the window.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_client != null)
            {
                _client.CancelAsync();
            }
        }
    }
}
