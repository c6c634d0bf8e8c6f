/*
 * Hosts a WebView2 browser that fills the panel. On Load it ensures the browser core exists, then
 * loads a page found under the plugin's calling directory, and stores the control in
 * Host.PluginSettings. When initialization completes, a host object is exposed to page script, and
 * a script runs after each navigation. When the handle is destroyed, the control is removed and
 * disposed.
 */
using System;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;

namespace WebViewHost
{
    internal class WebViewHostPanel : UserControl
    {
        public WebViewHostPanel()
        {
            InitializeComponent();
        }

        private async void WebViewHostPanel_Load(object sender, EventArgs e)
        {
            // Subscribed before the await, so the handler registers the host object when
            // initialization finishes and the page can reach it.
            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            if (webView.CoreWebView2 == null)
            {
                await webView.EnsureCoreWebView2Async(null, null);
            }
            // Attached only once the core exists and before Source is set, so the first navigation
            // also triggers the script.
            webView.NavigationCompleted += WebView_NavigationCompleted;
            webView.Source = new Uri(System.IO.Path.Combine(Host.PluginSettings.GetCallingDirectory(), StringResources.StringResources.GetString(29610)));
            // Host.PluginSettings.WebView is set only after the await, so other code reading it
            // gets a control whose core has been created.
            Host.PluginSettings.WebView = webView;
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            webView.CoreWebView2.AddHostObjectToScript(StringResources.StringResources.GetString(8290), new GIS4CAD.CustomWebView2HostObject());
        }

        private void WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The call is not awaited and its result is dropped, and it runs after every completed
            // navigation.
            webView.ExecuteScriptAsync(StringResources.StringResources.GetString(8342));
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            // The control is detached before it is disposed, and the field is cleared so the panel
            // keeps no disposed control.
            Controls.Remove(webView);
            webView.Dispose();
            webView = null;
        }

        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            webView = new WebView2();
            ((System.ComponentModel.ISupportInitialize)webView).BeginInit();
            SuspendLayout();
            // 
            // webView
            // 
            webView.AllowExternalDrop = true;
            webView.CreationProperties = null;
            webView.DefaultBackgroundColor = System.Drawing.Color.White;
            webView.Dock = System.Windows.Forms.DockStyle.Fill;
            webView.Location = new System.Drawing.Point(0, 0);
            webView.Name = StringResources.StringResources.GetString(8400);
            webView.Size = new System.Drawing.Size(654, 638);
            webView.TabIndex = 0;
            webView.ZoomFactor = 1D;
            // 
            // WebViewHostPanel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Controls.Add(webView);
            Name = StringResources.StringResources.GetString(8422);
            Size = new System.Drawing.Size(654, 638);
            Load += WebViewHostPanel_Load;
            ((System.ComponentModel.ISupportInitialize)webView).EndInit();
            ResumeLayout(false);
        }

        #endregion

        internal WebView2 webView;
    }
}
