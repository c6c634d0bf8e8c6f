/*
 * Creates a WPF user control whose content InitializeComponent loads from its paired markup.
 */
using System.Windows.Controls;

namespace ViewComponents
{
    partial class ComponentPanel : UserControl
    {
        #region Constructor
        public ComponentPanel()
        {
            InitializeComponent();
            
        }
        #endregion
    }
}
