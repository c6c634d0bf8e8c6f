// Stand-in for Telerik's RadProgressBar: a plain WPF progress bar.
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadProgressBar : ProgressBar
    {
    }
}
