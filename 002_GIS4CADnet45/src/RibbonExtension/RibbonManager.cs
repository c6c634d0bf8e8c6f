/*
 * Adds this plugin's commands to the AutoCAD user interface as a ribbon tab, a menu-bar popup and
 * a default context menu. DispatchCommand maps an incoming command string to LoadRibbon or
 * LoadMenu. LoadRibbon builds a tab with three panels of large buttons, with icons read from disk
 * next to the plugin. LoadMenu reaches the COM menu objects through late-bound reflection, builds
 * the popup once, caches it in static fields and inserts it into the menu bar. AddContextMenu
 * registers a context-menu extension at most once, guarded by a static flag.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Windows;
using CadTools;
using Host;
using Ribbon;

namespace RibbonExtension
{
	internal class RibbonBootstrap
	{
		/// <summary>
		/// Only two command strings are recognised; any other value falls through and does nothing.
		/// </summary>
		public static void DispatchCommand(string command)
		{
			if (command == StringResources.StringResources.GetString(13092))
			{
				RibbonBootstrap.LoadRibbon();
				return;
			}
			if (command == StringResources.StringResources.GetString(13106))
			{
				RibbonBootstrap.LoadMenu();
				return;
			}
		}

		/// <summary>
		/// Returns quietly when no ribbon palette set exists, and swallows any exception, so a
		/// failed ribbon build never reaches the caller.
		/// </summary>
		internal static void LoadRibbon()
		{
			try {
				if (Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet == null) {
					return;
				}
				RibbonBootstrap.AddTab(Autodesk.AutoCAD.Ribbon.RibbonServices.RibbonPaletteSet.RibbonControl);
			} catch {
			}
		}

		/// <summary>
		/// The tab is added, and its panels built, only when no existing tab's Id equals the
		/// resource string 13172; otherwise the new tab object is discarded.
		/// </summary>
		private static void AddTab(Autodesk.Windows.RibbonControl ribbonControl)
		{
			RibbonTab ribbonTab = new RibbonTab();
			ribbonTab.Title = StringResources.StringResources.GetString(13130);
			ribbonTab.Id = StringResources.StringResources.GetString(13148);
			bool tabExists = false;
			// A linear scan stops at the first matching Id.
			foreach (RibbonTab existingTab in ribbonControl.Tabs) {
				if (existingTab.Id == StringResources.StringResources.GetString(13172)) {
					tabExists = true;
					break;
				}
			}
			// Panels are attached only after the tab is in the control, and only on the first
			// insertion.
			if (!tabExists) {
				ribbonControl.Tabs.Add(ribbonTab);
				RibbonBootstrap.AddPanels(ribbonTab);
			}
		}

		/// <summary>
		/// Builds three panels in tab order, then fills them: nine buttons in the first, two in the
		/// second and two in the third. Every button passes null for description and image name, so
		/// AddButton looks up each icon by its command string.
		/// </summary>
		private static void AddPanels(RibbonTab tab)
		{
			RibbonPanelSource ribbonPanelSource = RibbonBootstrap.AddPanel(tab, StringResources.StringResources.GetString(13196));
			RibbonPanelSource ribbonPanelSource2 = RibbonBootstrap.AddPanel(tab, StringResources.StringResources.GetString(13208));
			RibbonPanelSource ribbonPanelSource3 = RibbonBootstrap.AddPanel(tab, StringResources.StringResources.GetString(13220));
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13232), StringResources.StringResources.GetString(13244), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13266), StringResources.StringResources.GetString(13278), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13322), StringResources.StringResources.GetString(13336), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13368), StringResources.StringResources.GetString(13376), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13398), StringResources.StringResources.GetString(13410), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13434), StringResources.StringResources.GetString(13446), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13464), StringResources.StringResources.GetString(13476), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13496), StringResources.StringResources.GetString(13508), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource, StringResources.StringResources.GetString(13540), StringResources.StringResources.GetString(13548), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource2, StringResources.StringResources.GetString(13572), StringResources.StringResources.GetString(13584), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource2, StringResources.StringResources.GetString(13628), StringResources.StringResources.GetString(13640), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource3, StringResources.StringResources.GetString(13674), StringResources.StringResources.GetString(13682), null, null);
			RibbonBootstrap.AddButton(ribbonPanelSource3, StringResources.StringResources.GetString(13710), StringResources.StringResources.GetString(13718), null, null);
		}

		/// <summary>
		/// The caller gets the panel's source rather than the panel, because buttons are added to
		/// the source's Items.
		/// </summary>
		private static RibbonPanelSource AddPanel(RibbonTab tab, string title)
		{
			RibbonPanelSource ribbonPanelSource = new RibbonPanelSource();
			ribbonPanelSource.Title = title;
			RibbonPanel ribbonPanel = new RibbonPanel();
			ribbonPanel.Source = ribbonPanelSource;
			// Lets the user switch the panel between horizontal and vertical layout.
			ribbonPanel.CanToggleOrientation = true;
			tab.Panels.Add(ribbonPanel);
			return ribbonPanelSource;
		}

		/// <summary>
		/// Each button loads its icon from imageName when one is given, otherwise from the command
		/// string.
		/// </summary>
		private static void AddButton(RibbonPanelSource panelSource, string text, string command, string description = null, string imageName = null)
		{
			RibbonButton ribbonButton = new RibbonButton();
			ribbonButton.Text = text;
			ribbonButton.ShowText = true;
			// Icon loading failures are swallowed so the button is still added, possibly with no
			// image.
			try {
				if (string.IsNullOrEmpty(imageName)) {
					// LoadImage returns null when neither icon file exists, leaving the button
					// without a picture.
					ribbonButton.LargeImage = RibbonBootstrap.LoadImage(command, 32, 32);
				} else {
					ribbonButton.LargeImage = RibbonBootstrap.LoadImage(imageName, 32, 32);
				}
				if (string.IsNullOrEmpty(imageName)) {
					// The small image is also requested at 32 by 32, the same size as the large
					// image.
					ribbonButton.Image = RibbonBootstrap.LoadImage(command, 32, 32);
				} else {
					ribbonButton.Image = RibbonBootstrap.LoadImage(imageName, 32, 32);
				}
			} catch {
			}
			ribbonButton.ShowImage = true;
			ribbonButton.Size = RibbonItemSize.Large;
			ribbonButton.Orientation = System.Windows.Controls.Orientation.Vertical;
			ribbonButton.Description = description;
			// The command string plus a resource suffix is what the handler receives when the
			// button is clicked.
			ribbonButton.CommandParameter = command + StringResources.StringResources.GetString(13746);
			ribbonButton.CommandHandler = new RibbonCommand();
			panelSource.Items.Add(ribbonButton);
			// Only the button whose command matches resource string 13752 is kept in
			// PluginSettings, so other code can reach that one button later.
			if (command == StringResources.StringResources.GetString(13752)) {
				PluginSettings.RibbonButton = ribbonButton;
			}
		}

		/// <summary>
		/// Looks in the calling directory for a file named after the given name; if it is missing,
		/// a fixed fallback file is tried; if both are absent, the result is null. For example,
		/// name "X" checks the folder from 13780 for "X" plus the 13794 suffix first.
		/// </summary>
		private static ImageSource LoadImage(string name, int height = 32, int width = 32)
		{
			string path = Path.Combine(PluginSettings.GetCallingDirectory(), StringResources.StringResources.GetString(13780), name + StringResources.StringResources.GetString(13794));
			string path2 = Path.Combine(PluginSettings.GetCallingDirectory(), StringResources.StringResources.GetString(13806), StringResources.StringResources.GetString(13820));
			if (File.Exists(path)) {
				return RibbonBootstrap.LoadBitmap(path, height, width);
			}
			if (File.Exists(path2)) {
				return RibbonBootstrap.LoadBitmap(path2, height, width);
			}
			return null;
		}

		/// <summary>
		/// Reads the whole file into memory before decoding. OnLoad caching makes EndInit decode
		/// the image at once, so the bitmap no longer depends on the stream afterwards.
		/// </summary>
		internal static BitmapImage LoadBitmap(string path, int height, int width)
		{
			BitmapImage bitmapImage = new BitmapImage();
			bitmapImage.BeginInit();
			bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
			bitmapImage.StreamSource = new MemoryStream(File.ReadAllBytes(path));
			// Decoding at the requested pixel size scales the image while it loads.
			bitmapImage.DecodePixelHeight = height;
			bitmapImage.DecodePixelWidth = width;
			bitmapImage.EndInit();
			// Freezing makes the bitmap read-only, so it can be shared across threads and UI
			// elements.
			bitmapImage.Freeze();
			return bitmapImage;
		}

		private static void LoadMenu()
		{
			RibbonBootstrap.InsertMenu();
		}

		/// <summary>
		/// The popup is built on the first call to GetPopupMenu; the second call in this line
		/// returns that cached object. The insert position is the menu-bar count minus 2: with five
		/// menus, for example, the popup goes in at index 3.
		/// </summary>
		public static void InsertMenu()
		{
			RibbonBootstrap.GetPopupMenu().GetType().InvokeMember(StringResources.StringResources.GetString(13840), BindingFlags.InvokeMethod, null, RibbonBootstrap.GetPopupMenu(), new object[] {
				RibbonBootstrap.GetMenuBarCount() - 2
			});
			// Set only when the invoke above did not throw.
			RibbonBootstrap.MenuInserted = true;
		}

		/// <summary>
		/// Makes sure a document is active before the COM menu bar is queried, creating and
		/// activating one when none exists.
		/// </summary>
		private static int GetMenuBarCount()
		{
			if (PluginSettings.GetActiveDocument() == null) {
				AcadHelpers.CreateAndActivateDocument();
			}
			object acadApplication = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
			object obj = acadApplication.GetType().InvokeMember(StringResources.StringResources.GetString(13874), BindingFlags.GetProperty, null, acadApplication, null);
			// The late-bound property value is unboxed straight to int; any other type throws
			// InvalidCastException.
			return (int)obj.GetType().InvokeMember(StringResources.StringResources.GetString(13892), BindingFlags.GetProperty, null, obj, null);
		}

		/// <summary>
		/// Resolved once through three late-bound steps: a property of the application, a method
		/// call with argument 0 on it, then a property of that result. The value is cached in menus
		/// for later calls.
		/// </summary>
		private static object Menus
		{
			get
			{
				if (RibbonBootstrap.menus == null) {
					object acadApplication = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
					object obj = acadApplication.GetType().InvokeMember(StringResources.StringResources.GetString(13906), BindingFlags.GetProperty, null, acadApplication, null);
					object obj2 = obj.GetType().InvokeMember(StringResources.StringResources.GetString(13930), BindingFlags.InvokeMethod, null, obj, new object[] {
						0
					});
					RibbonBootstrap.menus = obj2.GetType().InvokeMember(StringResources.StringResources.GetString(13942), BindingFlags.GetProperty, null, obj2, null);
				}
				return RibbonBootstrap.menus;
			}
		}

		/// <summary>
		/// The first call creates the popup through Menus and fills it; later calls return the
		/// cached object unchanged.
		/// </summary>
		private static object GetPopupMenu()
		{
			if (RibbonBootstrap.popupMenu == null) {
				RibbonBootstrap.popupMenu = RibbonBootstrap.Menus.GetType().InvokeMember(StringResources.StringResources.GetString(13956), BindingFlags.InvokeMethod, null, RibbonBootstrap.Menus, new object[] {
					StringResources.StringResources.GetString(13966)
				});
				Type type = RibbonBootstrap.popupMenu.GetType();
				// num++ passes the current value and then increments it, so the entries get
				// positions 0, 1, 2 and so on in call order.
				int num = 0;
				type.InvokeMember(StringResources.StringResources.GetString(13984), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14010),
					StringResources.StringResources.GetString(14022)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14046), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14072),
					StringResources.StringResources.GetString(14084)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14130), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14156),
					StringResources.StringResources.GetString(14170)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14204), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14230),
					StringResources.StringResources.GetString(14238)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14262), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14288),
					StringResources.StringResources.GetString(14300)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14326), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14352),
					StringResources.StringResources.GetString(14364)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14384), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14410),
					StringResources.StringResources.GetString(14422)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14444), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14470),
					StringResources.StringResources.GetString(14482)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14516), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14542),
					StringResources.StringResources.GetString(14550)
				});
				// Unlike its neighbours, this call passes only a position, with no label or
				// command strings.
				type.InvokeMember(StringResources.StringResources.GetString(14576), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++
				});
				type.InvokeMember(StringResources.StringResources.GetString(14604), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14630),
					StringResources.StringResources.GetString(14642)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14688), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14714),
					StringResources.StringResources.GetString(14726)
				});
				// This is the second call that passes only a position.
				type.InvokeMember(StringResources.StringResources.GetString(14762), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++
				});
				type.InvokeMember(StringResources.StringResources.GetString(14790), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14816),
					StringResources.StringResources.GetString(14824)
				});
				type.InvokeMember(StringResources.StringResources.GetString(14854), BindingFlags.InvokeMethod, null, RibbonBootstrap.popupMenu, new object[] {
					num++,
					StringResources.StringResources.GetString(14880),
					StringResources.StringResources.GetString(14888)
				});
			}
			return RibbonBootstrap.popupMenu;
		}

		/// <summary>
		/// ContextMenuAdded is set only after registration succeeds, so a call that throws leaves
		/// the flag false and a later call tries again with a new extension.
		/// </summary>
		public static void AddContextMenu()
		{
			if (RibbonBootstrap.ContextMenuAdded) {
				return;
			}
			RibbonBootstrap.ContextMenu = new Autodesk.AutoCAD.Windows.ContextMenuExtension();
			RibbonBootstrap.ContextMenu.Title = StringResources.StringResources.GetString(14918);
			Autodesk.AutoCAD.Windows.MenuItem menuItem = new Autodesk.AutoCAD.Windows.MenuItem(StringResources.StringResources.GetString(14930));
			try {
				RibbonBootstrap.ContextMenu.MenuItems.Add(menuItem);
				// The click handler is attached only after the item has been added to the
				// extension's item list.
				menuItem.Click += RibbonBootstrap.OnMenuItemClick;
				Autodesk.AutoCAD.ApplicationServices.Application.AddDefaultContextMenuExtension(RibbonBootstrap.ContextMenu);
				RibbonBootstrap.ContextMenuAdded = true;
			} catch {
			}
		}

		private static void OnMenuItemClick(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Set by InsertMenu after a successful insert.
		/// </summary>
		public static bool MenuInserted;

		/// <summary>
		/// Caches the menu collection resolved in Menus.
		/// </summary>
		private static object menus;

		/// <summary>
		/// Caches the popup built in GetPopupMenu, so it is created and filled at most once.
		/// </summary>
		private static object popupMenu;

		public static Autodesk.AutoCAD.Windows.ContextMenuExtension ContextMenu;

		/// <summary>
		/// Guards AddContextMenu against registering the extension twice.
		/// </summary>
		public static bool ContextMenuAdded;
	}
}
