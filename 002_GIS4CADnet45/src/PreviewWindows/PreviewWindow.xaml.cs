/*
 * Window of the scheme editor. It records itself in PluginSettings, and through the MvvmLight
 * messenger it takes its height from any double sent under DialogHeightToken until it closes.
 */
using System;
using System.Windows;
using AppMessages;
using GalaSoft.MvvmLight.Messaging;
using Host;

namespace PreviewWindows
{
    // The editor of coordinate-transformation schemes: a view of SchemeEditorViewModel.
    internal partial class PreviewWindow : Window
    {
        public PreviewWindow()
        {
            InitializeComponent();
            PluginSettings.SchemeEditorWindow = this;
            Messenger.Default.Register<double>(this, Messages.DialogHeightToken, height => Height = height, false);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregistering here stops height messages from reaching a closed window.
            Messenger.Default.Unregister<double>(this, Messages.DialogHeightToken);
            base.OnClosed(e);
        }
    }
}
