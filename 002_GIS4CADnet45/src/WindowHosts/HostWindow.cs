/*
 * Defines a custom WPF window whose layout InitializeComponent loads from its paired markup.
 */
using System.Windows;

namespace WindowHosts
{
    /// <summary>
    /// 自定义窗体
    /// </summary>
    partial class HostWindow : Window
    {
        #region Constructor
        public HostWindow()
        {
            InitializeComponent();
        }
        #endregion
    }
}
