// Stand-in for AutoCAD's ActiveX objects (Autodesk.AutoCAD.Interop): the application's menu bar and menu groups, plain objects called by name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AutoCAD.Interop
{
    public class AcadApplication
    {
        internal AcadApplication()
        {
            var acad = new AcadMenuGroup("ACAD", MenuBar);
            foreach (string name in new[] { "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Draw", "Dime&nsion", "&Modify", "&Parametric", "&Window", "&Help" })
                acad.Menus.Add(name).InsertInMenuBar(MenuBar.Count);
            MenuGroups = new AcadMenuGroups(acad);
        }

        public AcadMenuBar MenuBar { get; } = new AcadMenuBar();
        public AcadMenuGroups MenuGroups { get; }

        public void ZoomExtents() { ApplicationServices.Application.DocumentManager.MdiActiveDocument.ZoomExtents(); }
    }

    // the pull-down menus shown on the menu bar, left to right
    public class AcadMenuBar
    {
        internal readonly List<AcadPopupMenu> Menus = new List<AcadPopupMenu>();
        public int Count { get { return Menus.Count; } }
        /// <summary>
        /// Takes only an integer index in this stub, while AutoCAD's Item also accepts a name.
        /// </summary>
        public AcadPopupMenu Item(int index) { return Menus[index]; }
    }

    public class AcadMenuGroups
    {
        private readonly List<AcadMenuGroup> groups;
        internal AcadMenuGroups(params AcadMenuGroup[] groups) { this.groups = groups.ToList(); }
        /// <summary>
        /// Takes only an integer index in this stub, while AutoCAD's Item also accepts the menu
        /// group's name.
        /// </summary>
        public AcadMenuGroup Item(int index) { return groups[index]; }
    }

    public class AcadMenuGroup
    {
        internal AcadMenuGroup(string name, AcadMenuBar menuBar) { Name = name; Menus = new AcadPopupMenus(menuBar); }
        public string Name { get; }
        public AcadPopupMenus Menus { get; }
    }

    public class AcadPopupMenus
    {
        private readonly List<AcadPopupMenu> menus = new List<AcadPopupMenu>();
        private readonly AcadMenuBar menuBar;

        internal AcadPopupMenus(AcadMenuBar menuBar) { this.menuBar = menuBar; }

        public AcadPopupMenu Add(string menuName)
        {
            var menu = new AcadPopupMenu(menuName, menuBar);
            menus.Add(menu);
            return menu;
        }
    }

    public enum AcMenuItemType { acMenuItem = 0, acMenuSeparator = 1 }

    public class AcadPopupMenuItem
    {
        internal AcadPopupMenuItem(AcMenuItemType type, string label, string macro) { Type = type; Label = label; Macro = macro; }
        public AcMenuItemType Type { get; }
        public string Label { get; }
        public string Macro { get; }
    }

    public class AcadPopupMenu
    {
        private readonly AcadMenuBar menuBar;
        private readonly List<AcadPopupMenuItem> items = new List<AcadPopupMenuItem>();

        internal AcadPopupMenu(string name, AcadMenuBar menuBar) { Name = name; this.menuBar = menuBar; }

        public string Name { get; }
        public int Count { get { return items.Count; } }
        public AcadPopupMenuItem Item(int index) { return items[index]; }

        private AcadPopupMenuItem Insert(int index, AcadPopupMenuItem item)
        {
            items.Insert(Math.Max(0, Math.Min(index, items.Count)), item);
            return item;
        }

        public AcadPopupMenuItem AddMenuItem(int index, string label, string macro) { return Insert(index, new AcadPopupMenuItem(AcMenuItemType.acMenuItem, label, macro)); }

        public AcadPopupMenuItem AddSeparator(int index) { return Insert(index, new AcadPopupMenuItem(AcMenuItemType.acMenuSeparator, "", "")); }

        public void InsertInMenuBar(int index)
        {
            if (menuBar.Menus.Contains(this)) throw new InvalidOperationException("The menu is on the menu bar already");
            menuBar.Menus.Insert(Math.Max(0, Math.Min(index, menuBar.Menus.Count)), this);
        }
    }
}
