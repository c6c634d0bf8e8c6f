// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Windows): palette sets shown as WinForms windows, context menus, the file dialog.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Windows
{
    public class Window
    {
        /// <summary>
        /// Always zero; in AutoCAD this is the handle of the window.
        /// </summary>
        public IntPtr Handle { get { return IntPtr.Zero; } }
    }

    [Flags]
    public enum PaletteSetStyles { ShowAutoHideButton = 2, ShowCloseButton = 8, ShowPropertiesMenu = 16, NameEditable = 64 }

    public enum PaletteSetTitleBarLocation { Left = 0, Right = 1 }

    [Flags]
    public enum DockSides { None = 0, Left = 4096, Right = 8192, Top = 16384, Bottom = 32768 }

    public class Palette
    {
        internal Palette(PaletteSet set, string name, Control control) { PaletteSet = set; Name = name; Control = control; }
        public PaletteSet PaletteSet { get; }
        public string Name { get; set; }
        internal Control Control { get; }
    }

    // a palette set is a window with a tab for each palette
    public class PaletteSet
    {
        private readonly List<Palette> palettes = new List<Palette>();
        private Form form;
        private TabControl tabs;
        private Size size = new Size(300, 500);

        public PaletteSet(string name) { Name = name; }
        /// <summary>
        /// The GUID is ignored; AutoCAD uses it to keep the palette set's size and place between
        /// sessions.
        /// </summary>
        public PaletteSet(string name, Guid toolId) : this(name) { }

        public string Name { get; set; }
        public PaletteSetStyles Style { get; set; }
        public PaletteSetTitleBarLocation TitleBarLocation { get; set; }
        public DockSides Dock { get; set; }
        public int Opacity { get; set; } = 100;
        public Size MinimumSize { get; set; }
        public bool KeepFocus { get; set; }
        public int Count { get { return palettes.Count; } }
        public Palette this[int index] { get { return palettes[index]; } }

        public Size Size
        {
            get { return size; }
            set { size = value; if (form != null) form.Size = value; }
        }

        private Form Form
        {
            get
            {
                if (form == null)
                {
                    // Name, MinimumSize and Opacity are read only when the window is first built,
                    // so later changes don't reach it; Style, Dock, TitleBarLocation and KeepFocus
                    // are kept but never applied, whereas AutoCAD applies all of these to the
                    // palette set.
                    form = new Form { Text = Name, Size = size, MinimumSize = MinimumSize, Opacity = Opacity / 100.0, ShowInTaskbar = false };
                    tabs = new TabControl { Dock = DockStyle.Fill };
                    form.Controls.Add(tabs);
                    foreach (Palette p in palettes) AddTab(p);
                    form.FormClosing += (s, e) => { e.Cancel = true; form.Hide(); };
                }
                return form;
            }
        }

        private void AddTab(Palette p)
        {
            var page = new TabPage(p.Name);
            p.Control.Dock = DockStyle.Fill;
            page.Controls.Add(p.Control);
            tabs.TabPages.Add(page);
        }

        public Palette Add(string name, Control control)
        {
            var p = new Palette(this, name, control);
            palettes.Add(p);
            if (form != null) AddTab(p);
            return p;
        }

        public void Remove(int index)
        {
            palettes.RemoveAt(index);
            if (form != null) tabs.TabPages.RemoveAt(index);
        }

        public void Activate(int index)
        {
            if (index < 0 || index >= palettes.Count) throw new ArgumentOutOfRangeException("index");
            if (form != null) tabs.SelectedIndex = index;
        }

        public bool Visible
        {
            get { return form != null && form.Visible; }
            set
            {
                if (value) Form.Show();
                else if (form != null) form.Hide();
            }
        }
    }

    public class MenuItem
    {
        public MenuItem(string value) { Text = value; }
        public string Text { get; set; }
        public event EventHandler Click;
        internal void OnClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public class MenuItemCollection : Collection<MenuItem> { }

    public class ContextMenuExtension
    {
        public string Title { get; set; }
        public MenuItemCollection MenuItems { get; } = new MenuItemCollection();
    }

    public class OpenFileDialog
    {
        [Flags]
        public enum OpenFileDialogFlags { AllowAnyExtension = 4, AllowMultiple = 32 }

        private readonly System.Windows.Forms.OpenFileDialog dialog;

        // extension: the extensions the dialog offers, separated by semicolons
        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            string patterns = string.Join(";", extension.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(e => "*." + e.Trim()));
            var filters = new List<string>();
            if (patterns.Length > 0) filters.Add(patterns + "|" + patterns);
            if ((flags & OpenFileDialogFlags.AllowAnyExtension) != 0 || patterns.Length == 0) filters.Add("*.*|*.*");
            dialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = title,
                FileName = defaultName,
                Multiselect = (flags & OpenFileDialogFlags.AllowMultiple) != 0,
                Filter = string.Join("|", filters)
            };
        }

        public DialogResult ShowDialog() { return dialog.ShowDialog(); }

        public string[] GetFilenames() { return dialog.FileNames; }
    }
}
