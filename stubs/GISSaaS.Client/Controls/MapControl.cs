// Stand-in for the vendor's map renderer GISSaaS.Controls.MapControl: it draws no map, it shows which base map it was asked to load.
using System.Drawing;
using System.Windows.Forms;

namespace GISSaaS.Controls
{
    public class MapControl : Label
    {
        public MapControl()
        {
            TextAlign = ContentAlignment.MiddleCenter;
        }

        public void LoadBaseMap(string baseMapName)
        {
            Text = "底图：" + baseMapName;
        }
    }
}
