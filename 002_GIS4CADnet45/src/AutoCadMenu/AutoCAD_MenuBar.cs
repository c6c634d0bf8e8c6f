/*
 * Adds one item to the right-click menu AutoCAD shows for a selected entity, and clicking it sends
 * a command string to the active drawing. RegisterContextMenu must run before
 * UnregisterContextMenu, because removal passes the same extension object kept in the static
 * field.
 */
using System;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

namespace AutoCadMenu
{
    class ContextMenuRegistrar
    {
        static ContextMenuExtension cm;


        public static void RegisterContextMenu()
        {
            cm = new Autodesk.AutoCAD.Windows.ContextMenuExtension();
            Autodesk.AutoCAD.Windows.MenuItem entitySettingItem = new Autodesk.AutoCAD.Windows.MenuItem("类型设置");
            entitySettingItem.Click += new EventHandler(MT_EntitySetting_Fun);
            cm.MenuItems.Add(entitySettingItem);
            // Registering against the base Entity class makes the item appear for every entity
            // type derived from it.
            Autodesk.AutoCAD.ApplicationServices.Application.AddObjectContextMenuExtension(RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Entity)), cm);
        }
        public static void UnregisterContextMenu()
        {
            Autodesk.AutoCAD.ApplicationServices.Application.RemoveObjectContextMenuExtension(RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Entity)), cm);
        }



        //菜单_类型设置
        static void MT_EntitySetting_Fun(object s, EventArgs args)
        {
            // The trailing space submits the command like Enter. The flags activate the document,
            // skip wrapping up an inactive one and turn off command echo.
            Application.DocumentManager.MdiActiveDocument.SendStringToExecute("DuyKtdYnar ", true, false, false);
        }
    }
}
