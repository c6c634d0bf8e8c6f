// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.ApplicationServices): the application with its documents, system variables and context menus.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

[assembly: InternalsVisibleTo("acad")]
[assembly: InternalsVisibleTo("GIS4CAD.Tests")]

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public class Application
    {
        /// <summary>
        /// Only these two variables exist here, so any other name throws eInvalidInput. AutoCAD
        /// throws that only for names it does not know.
        /// </summary>
        private static readonly Dictionary<string, object> systemVariables = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        {
            { "ACADVER", "23.1s (LMS Tech)" },
            { "SCREENSIZE", new Point2d(1024, 768) }
        };

        protected Application() { }

        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static Window MainWindow { get; } = new Window();

        /// <summary>
        /// The version is fixed here, whereas AutoCAD reports the version of the running product.
        /// </summary>
        public static Version Version { get { return new Version(23, 1); } }

        public static object GetSystemVariable(string name)
        {
            object value;
            if (!systemVariables.TryGetValue(name, out value)) throw new AcException(ErrorStatus.InvalidInput, name);
            return value;
        }

        public static void SetSystemVariable(string name, object value)
        {
            GetSystemVariable(name);
            systemVariables[name] = value;
        }

        /// <summary>
        /// This stub only calls ShowDialog, whereas AutoCAD shows the window owned by its main
        /// window.
        /// </summary>
        public static bool? ShowModalWindow(System.Windows.Window window) { return window.ShowDialog(); }
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public sealed class Application : Core.Application
    {
        private Application() { }

        // AutoCAD's ActiveX application object, a plain object here that answers by name the members the menu code calls
        public static object AcadApplication { get; } = new Interop.AcadApplication();

        internal static readonly List<ContextMenuExtension> DefaultContextMenus = new List<ContextMenuExtension>();
        internal static readonly List<KeyValuePair<RXClass, ContextMenuExtension>> ObjectContextMenus = new List<KeyValuePair<RXClass, ContextMenuExtension>>();

        public static void AddDefaultContextMenuExtension(ContextMenuExtension menuExtension) { DefaultContextMenus.Add(menuExtension); }

        public static void RemoveDefaultContextMenuExtension(ContextMenuExtension menuExtension) { DefaultContextMenus.Remove(menuExtension); }

        public static void AddObjectContextMenuExtension(RXClass rxClass, ContextMenuExtension menuExtension)
        {
            ObjectContextMenus.Add(new KeyValuePair<RXClass, ContextMenuExtension>(rxClass, menuExtension));
        }

        public static void RemoveObjectContextMenuExtension(RXClass rxClass, ContextMenuExtension menuExtension)
        {
            ObjectContextMenus.Remove(new KeyValuePair<RXClass, ContextMenuExtension>(rxClass, menuExtension));
        }

        // the context menu of an entity: the extensions for its class, then the default ones
        internal static List<MenuItem> ContextMenuItems(Entity entity)
        {
            RXClass type = RXObject.GetClass(entity.GetType());
            return ObjectContextMenus.Where(kv => type.IsDerivedFrom(kv.Key)).Select(kv => kv.Value)
                .Concat(DefaultContextMenus).SelectMany(m => m.MenuItems).ToList();
        }

        public static System.Windows.Forms.DialogResult ShowModalDialog(System.Windows.Forms.Form formToShow) { return formToShow.ShowDialog(); }
    }

    public sealed class DocumentCollection : IEnumerable
    {
        private readonly List<Document> documents = new List<Document>();
        private Document active;
        private int created;

        internal DocumentCollection() { active = Add(null); }

        public int Count { get { return documents.Count; } }

        public Document MdiActiveDocument
        {
            get { return active; }
            set { active = value; }
        }

        // a new drawing; the stand-in has no template files, every drawing starts as AutoCAD's default one
        public Document Add(string templateFileName)
        {
            var d = new Document("Drawing" + ++created + ".dwg");
            documents.Add(d);
            return d;
        }

        internal void Close(Document document)
        {
            documents.Remove(document);
            if (active == document) active = documents.LastOrDefault();
        }

        public IEnumerator GetEnumerator() { return documents.ToList().GetEnumerator(); }
    }

    public static class DocumentCollectionExtension
    {
        public static Document Open(this DocumentCollection documents, string fileName, bool forReadOnly)
        {
            return Open(documents, fileName, forReadOnly, null);
        }

        /// <summary>
        /// This stub always throws, whereas AutoCAD opens the DWG file and adds it to the
        /// documents.
        /// </summary>
        public static Document Open(this DocumentCollection documents, string fileName, bool forReadOnly, string password)
        {
            throw new AcException(ErrorStatus.NotImplementedYet, "The stand-in keeps drawings in memory and reads no DWG files");
        }
    }

    public static class DocumentExtension
    {
        public static void CloseAndSave(this Document document, string fileName)
        {
            // The stub always saves in the AC1027 format, whatever format the drawing came from.
            document.Database.SaveAs(fileName, DwgVersion.AC1027);
            CloseAndDiscard(document);
        }

        public static void CloseAndDiscard(this Document document) { Core.Application.DocumentManager.Close(document); }
    }

    public sealed class Document
    {
        internal Document(string name)
        {
            Name = name;
            Database = new Database(true, false);
            Editor = new Editor(this);
        }

        public string Name { get; }
        public Database Database { get; }
        public Editor Editor { get; }
        public Window Window { get; } = new Window();
        public TransactionManager TransactionManager { get { return Database.TransactionManager; } }

        // command-line input sent by SendStringToExecute or a menu macro, not yet read
        internal string Pending = "";

        // the objects selected before a command (the pickfirst selection)
        internal ObjectId[] PickFirst = new ObjectId[0];

        // the view: its centre and height in drawing units
        internal Point2d ViewCenter = new Point2d(6, 4.5);
        internal double ViewHeight = 9;

        private int locks;
        public DocumentLock LockDocument() { locks++; return new DocumentLock(() => locks--); }
        public DocumentLockMode LockMode() { return locks > 0 ? DocumentLockMode.Write : DocumentLockMode.NotLocked; }

        /// <summary>
        /// The stub only appends the text to Pending and ignores the three flags. AutoCAD queues
        /// the string on its command line and runs it when idle, echoing it if asked.
        /// </summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand)
        {
            Pending += command;
        }

        // the next item of command-line input: up to a space or a line end, or a whole parenthesised expression
        internal string TakePending()
        {
            int end = Pending.IndexOfAny(new[] { ' ', '\r', '\n' });
            if (Pending.StartsWith("("))
            {
                int depth = 0;
                bool quoted = false;
                for (end = 0; end < Pending.Length; end++)
                {
                    char c = Pending[end];
                    if (c == '"') quoted = !quoted;
                    else if (!quoted && c == '(') depth++;
                    else if (!quoted && c == ')' && --depth == 0) { end++; break; }
                }
            }
            if (end < 0 || end > Pending.Length) end = Pending.Length;
            string item = Pending.Substring(0, end);
            if (end < Pending.Length && Pending[end] == '\r') end++;
            if (end < Pending.Length && (Pending[end] == ' ' || Pending[end] == '\n')) end++;
            Pending = Pending.Substring(end);
            return item;
        }

        internal static Point2d ScreenSize { get { return (Point2d)Core.Application.GetSystemVariable("SCREENSIZE"); } }

        // the view that shows at least the given width and height, at the screen's proportions
        internal void SetView(Point2d center, double width, double height)
        {
            ViewCenter = center;
            ViewHeight = Math.Max(height, width * ScreenSize.Y / ScreenSize.X);
        }

        // AutoCAD's ZoomExtents: the view shows all of model space; rays and construction lines, endless, don't count
        internal void ZoomExtents()
        {
            List<Entity> entities = Database.ModelSpace().Entities().Where(x => !(x is Xline)).ToList();
            if (entities.Count == 0) return;
            Extents3d e = Extents3d.Of(entities.SelectMany(x => x.ExtentPoints()));
            SetView(new Point2d((e.MinPoint.X + e.MaxPoint.X) / 2, (e.MinPoint.Y + e.MaxPoint.Y) / 2), e.MaxPoint.X - e.MinPoint.X, e.MaxPoint.Y - e.MinPoint.Y);
        }
    }

    public enum DocumentLockMode { NotLocked = 0, Write = 4 }

    public sealed class DocumentLock : IDisposable
    {
        private Action unlock;
        internal DocumentLock(Action unlock) { this.unlock = unlock; }
        public void Dispose() { if (unlock != null) unlock(); unlock = null; }
    }
}
