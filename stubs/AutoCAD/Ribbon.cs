// Stand-in for the AutoCAD .NET API (Autodesk.Windows and Autodesk.AutoCAD.Ribbon): the ribbon's tabs, panels and buttons, keeping the WPF values the plug-in assigns.
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace Autodesk.Windows
{
    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public string Id { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool CanToggleOrientation { get; set; }
    }

    public class RibbonPanelSource
    {
        public string Title { get; set; }
        public Collection<RibbonItem> Items { get; } = new Collection<RibbonItem>();
    }

    public enum RibbonItemSize { Standard = 0, Large = 1 }

    public class RibbonItem
    {
        public string Text { get; set; }
        public bool ShowText { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public bool ShowImage { get; set; }
        public RibbonItemSize Size { get; set; }
        public string Description { get; set; }
    }

    // a click runs CommandHandler.Execute(button)
    public class RibbonButton : RibbonItem
    {
        public System.Windows.Controls.Orientation Orientation { get; set; }
        public object CommandParameter { get; set; }
        public ICommand CommandHandler { get; set; }
    }
}

namespace Autodesk.AutoCAD.Ribbon
{
    public class RibbonPaletteSet : Windows.PaletteSet
    {
        internal RibbonPaletteSet() : base("Ribbon") { }
        public Autodesk.Windows.RibbonControl RibbonControl { get; } = new Autodesk.Windows.RibbonControl();
    }

    // the ribbon is on, as in a new AutoCAD session
    public static class RibbonServices
    {
        public static RibbonPaletteSet RibbonPaletteSet { get; } = new RibbonPaletteSet();
    }
}
