using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;

namespace Host
{
    // The plug-in's static state and settings, shared by its commands, palettes and dialogs.
    internal static class PluginSettings
    {
        // The paid model: VIP and licence checks are in force.
        internal static bool IsVisibleByDefault = true;
        // Features that may be exported without an active VIP.
        internal static int PendingCount = 1000;
        // Scales of the precision model: geographic and projected coordinates.
        internal static int GeographicScale = 100000000;
        /// <summary>
        /// With these scales a projected coordinate keeps four decimals and a geographic one eight,
        /// e.g. 123.456789 becomes 123.4568 when projected.
        /// </summary>
        internal static int ProjectedScale = 10000;

        // Named-objects dictionary and Xrecord key of the layer settings.
        internal static string DictionaryName = "GIS4CAD";
        internal static string LayerSettingsKey = "LayerSettings";
        // RegApp whose value on a layer record is the layer's key field.
        internal static string KeyFieldRegApp = "GIS4CAD_KEYFIELD";
        // The "all layers" entry of the layer lists.
        internal static string AllLayersName = "全部图层";
        // What CheckOnline asks the service about.
        internal static string DisplayName = "GIS4CAD";

        internal static bool IsAutoLoad;
        // False while the web map drives the drawing's view.
        internal static bool IsReady = true;

        internal static List<TypedValue> XDataFields;
        internal static ProgressMeter ProgressMeter;

        // Palettes: the layer palette (LayerPaletteSet with its LayerPanel) and the attribute tables at the bottom.
        internal static PaletteSet LayerPaletteSet;
        internal static LayerPanels.LayerPanel LayerPanel;
        internal static PaletteSet SearchPalette;
        internal static LayerTabs.LayerTabsControl AttributeTables;
        private static object ribbonButton;
        /// <summary>
        /// Held as object for the same reason as the windows below: the ribbon type is only touched
        /// when the property is used.
        /// </summary>
        internal static Autodesk.Windows.RibbonButton RibbonButton { get { return (Autodesk.Windows.RibbonButton)ribbonButton; } set { ribbonButton = value; } }
        internal static Microsoft.Web.WebView2.WinForms.WebView2 WebView;

        // Open dialogs, each set by its window and used as the owner of its messages. The WPF types stay out of
        // the fields, so that the class also loads where WPF is missing.
        private static object aboutWindow;
        /// <summary>
        /// Each of these is null until its window assigns itself; the cast cannot fail because only
        /// the typed setter writes the field.
        /// </summary>
        internal static System.Windows.Window AboutWindow { get { return (System.Windows.Window)aboutWindow; } set { aboutWindow = value; } }
        private static object settingsWindow;
        internal static System.Windows.Window SettingsWindow { get { return (System.Windows.Window)settingsWindow; } set { settingsWindow = value; } }
        private static object errorWindow;
        internal static System.Windows.Window ErrorWindow { get { return (System.Windows.Window)errorWindow; } set { errorWindow = value; } }
        private static object helpWindow;
        internal static System.Windows.Window HelpWindow { get { return (System.Windows.Window)helpWindow; } set { helpWindow = value; } }
        private static object progressWindow;
        internal static System.Windows.Window ProgressWindow { get { return (System.Windows.Window)progressWindow; } set { progressWindow = value; } }
        private static object previewWindow;
        internal static System.Windows.Window PreviewWindow { get { return (System.Windows.Window)previewWindow; } set { previewWindow = value; } }
        private static object connectionWindow;
        internal static System.Windows.Window ConnectionWindow { get { return (System.Windows.Window)connectionWindow; } set { connectionWindow = value; } }
        private static object schemeEditorWindow;
        internal static System.Windows.Window SchemeEditorWindow { get { return (System.Windows.Window)schemeEditorWindow; } set { schemeEditorWindow = value; } }
        private static object coordTransWindow;
        /// <summary>
        /// ImageViews.ImageWindow registers itself here from its constructor.
        /// </summary>
        internal static System.Windows.Window CoordTransWindow { get { return (System.Windows.Window)coordTransWindow; } set { coordTransWindow = value; } }

        /// <summary>
        /// MdiActiveDocument is null when no drawing is open, so GetActiveEditor throws then.
        /// </summary>
        internal static Document GetActiveDocument()
        {
            return Application.DocumentManager.MdiActiveDocument;
        }

        internal static DocumentCollection GetDocumentManager()
        {
            return Application.DocumentManager;
        }

        internal static Editor GetActiveEditor()
        {
            return GetActiveDocument().Editor;
        }

        /// <summary>
        /// The working database, which can differ from the active document's database while another
        /// database is made working.
        /// </summary>
        internal static Database GetWorkingDatabase()
        {
            return HostApplicationServices.WorkingDatabase;
        }

        /// <summary>
        /// The folder of this plug-in's assembly, not the host's current directory.
        /// </summary>
        internal static string GetCallingDirectory()
        {
            return Path.GetDirectoryName(typeof(PluginSettings).Assembly.Location);
        }

        /// <summary>
        /// The assembly version, which need not match the file version.
        /// </summary>
        internal static Version GetProductVersion()
        {
            return typeof(PluginSettings).Assembly.GetName().Version;
        }
    }
}
