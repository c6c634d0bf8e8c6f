// Stand-in host for AutoCAD: loads a plug-in as NETLOAD does and runs its commands from the command line (standard input).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Application;

namespace Acad
{
    /// <summary>
    /// Hosts one plug-in assembly in a console: Main loads it as NETLOAD would, runs the command
    /// loop until QUIT or end of input, then calls the extension application's Terminate. Load
    /// registers each CommandMethod by global name, case-insensitively, keeping the first method
    /// found for a name, and Invoke prints any exception rather than letting it end the process.
    /// The loop first drains text queued in the document's Pending, such as menu macros, and
    /// otherwise reads a line, where a leading colon stands for a mouse action on a menu or context
    /// menu. Built-in LIST, LINE and -LAYER are matched before plug-in commands.
    /// </summary>
    internal static class Program
    {
        private static readonly Dictionary<string, Tuple<MethodInfo, CommandFlags>> commands = new Dictionary<string, Tuple<MethodInfo, CommandFlags>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Tuple<Document, Type>, object> commandObjects = new Dictionary<Tuple<Document, Type>, object>();

        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: acad <plug-in.dll>");
                return 2;
            }
            Editor.Input = new PumpingReader(Console.In);
            Editor.Echo = Console.IsInputRedirected;
            Assembly plugin = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            IExtensionApplication application = Load(plugin);
            CommandLoop();
            if (application != null) Invoke(application.Terminate);
            return 0;
        }

        // as NETLOAD: the extension application is created and initialised, the command methods are registered
        private static IExtensionApplication Load(Assembly plugin)
        {
            Type[] types;
            try { types = plugin.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var declared = plugin.GetCustomAttributes(typeof(ExtensionApplicationAttribute), false).Cast<ExtensionApplicationAttribute>().FirstOrDefault();
            Type appType = declared != null ? declared.Type : types.FirstOrDefault(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract);
            Type[] commandClasses = plugin.GetCustomAttributes(typeof(CommandClassAttribute), false).Cast<CommandClassAttribute>().Select(a => a.Type).ToArray();
            foreach (Type t in commandClasses.Length > 0 ? commandClasses : types)
            {
                MethodInfo[] methods;
                try { methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance); }
                catch (System.Exception) { continue; }
                foreach (MethodInfo m in methods)
                {
                    object[] attributes;
                    try { attributes = m.GetCustomAttributes(typeof(CommandMethodAttribute), false); }
                    catch (System.Exception) { continue; }
                    foreach (CommandMethodAttribute a in attributes)
                        if (!commands.ContainsKey(a.GlobalName)) commands.Add(a.GlobalName, Tuple.Create(m, a.Flags));
                }
            }
            if (appType == null) return null;
            var application = (IExtensionApplication)Activator.CreateInstance(appType);
            Invoke(application.Initialize);
            return application;
        }

        private static void Invoke(Action action)
        {
            try { action(); }
            catch (System.Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Console.WriteLine();
                Console.WriteLine("Unhandled exception: " + e);
            }
        }

        private static void CommandLoop()
        {
            while (true)
            {
                Document doc = AcadApp.DocumentManager.MdiActiveDocument;
                Console.Write("Command: ");
                string item;
                if (doc.Pending.Length > 0)
                {
                    item = doc.TakePending();
                    Console.WriteLine(item);
                }
                else
                {
                    string line = Editor.Input.ReadLine();
                    if (Editor.Echo) Console.WriteLine(line);
                    if (line == null) return;
                    if (line.TrimStart().StartsWith(":"))
                    {
                        Gesture(doc, line.Trim());
                        continue;
                    }
                    doc.Pending += line + "\n";
                    item = doc.TakePending();
                }
                string name = item.TrimStart('_', '.').ToUpperInvariant();
                Tuple<MethodInfo, CommandFlags> command;
                if (name.Length == 0) continue;
                // AutoCAD's QUIT asks whether to save changes, but here it ends the loop at once.
                if (name == "QUIT") return;
                if (name == "LIST") List(doc);
                else if (name == "LINE") Line(doc);
                else if (name == "-LAYER") Layer(doc);
                else if (commands.TryGetValue(name, out command)) Run(doc, command.Item1, command.Item2);
                else Console.WriteLine("Unknown command \"" + name + "\".  Press F1 for help.");
            }
        }

        // instance command methods run on one object of their class per document
        private static void Run(Document doc, MethodInfo method, CommandFlags flags)
        {
            if ((flags & CommandFlags.UsePickSet) == 0) doc.PickFirst = new ObjectId[0];
            Invoke(() =>
            {
                object target = null;
                var key = Tuple.Create(doc, method.DeclaringType);
                if (!method.IsStatic && !commandObjects.TryGetValue(key, out target)) commandObjects.Add(key, target = Activator.CreateInstance(method.DeclaringType));
                method.Invoke(target, null);
            });
            doc.PickFirst = new ObjectId[0];
        }

        // AutoCAD's LINE: a line from each point to the next, on the current layer, until an empty answer
        private static void Line(Document doc)
        {
            PromptPointResult from = doc.Editor.GetPoint("\nSpecify first point: ");
            // AutoCAD's LINE also offers Undo and Close at the next-point prompt, but this one
            // takes only points and commits each segment in its own transaction.
            for (PromptPointResult to; from.Status == PromptStatus.OK; from = to)
            {
                to = doc.Editor.GetPoint("\nSpecify next point: ");
                if (to.Status != PromptStatus.OK) return;
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    var space = (BlockTableRecord)tr.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                    var line = new Line(from.Value, to.Value);
                    space.AppendEntity(line);
                    tr.AddNewlyCreatedDBObject(line, true);
                    tr.Commit();
                }
            }
        }

        // AutoCAD's -LAYER, its Make option: creates the layer if it is missing and makes it current
        private static void Layer(Document doc)
        {
            PromptResult option;
            while ((option = doc.Editor.GetKeywords("\nEnter an option [Make]: ", "Make")).Status == PromptStatus.OK)
            {
                PromptResult name = doc.Editor.GetString("\nEnter name for new layer (becomes the current layer): ");
                if (name.Status != PromptStatus.OK) return;
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    var layers = (LayerTable)tr.GetObject(doc.Database.LayerTableId, OpenMode.ForWrite);
                    if (!layers.Has(name.StringResult))
                    {
                        var layer = new LayerTableRecord { Name = name.StringResult };
                        layers.Add(layer);
                        tr.AddNewlyCreatedDBObject(layer, true);
                    }
                    doc.Database.Clayer = layers[name.StringResult];
                    tr.Commit();
                }
            }
        }

        // AutoCAD's LIST over all of model space, with each entity's XData
        private static void List(Document doc)
        {
            // AutoCAD's LIST prompts the user to select objects, but this one asks nothing and
            // lists every entity in model space.
            foreach (Entity e in doc.Database.ModelSpace().Entities())
            {
                Console.WriteLine("{0}  Handle = {1}  Layer: \"{2}\"  Color: {3}", e.DxfName, e.Handle, e.Layer, e.Color);
                Console.WriteLine("    " + e.Describe());
                string app = null;
                foreach (TypedValue v in e.XData == null ? new TypedValue[0] : e.XData.AsArray())
                {
                    if (v.TypeCode == (short)DxfCode.ExtendedDataRegAppName) Console.Write((app == null ? "" : "\n") + "    XData \"" + (app = (string)v.Value) + "\":");
                    else Console.Write(" " + v);
                }
                if (app != null) Console.WriteLine();
            }
        }

        // what the user does with the mouse: ":menu" shows the menu bar, ":menu <label>" clicks an item;
        // ":context <handle>" opens the context menu of an entity (selecting it), ":context <handle> <label>" picks an item
        private static void Gesture(Document doc, string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
            if (verb == ":menu") Menu(doc, rest);
            else if (verb == ":context") Context(doc, rest);
            else Console.WriteLine("Host actions: :menu [label], :context <handle> [label]");
        }

        private static void Menu(Document doc, string label)
        {
            var menuBar = ((AcadApplication)AcadApp.AcadApplication).MenuBar;
            var items = new List<AcadPopupMenuItem>();
            for (int i = 0; i < menuBar.Count; i++)
            {
                AcadPopupMenu menu = menuBar.Item(i);
                if (label.Length == 0) Console.WriteLine(menu.Name.Replace("&", ""));
                for (int j = 0; j < menu.Count; j++)
                {
                    AcadPopupMenuItem item = menu.Item(j);
                    items.Add(item);
                    if (label.Length > 0) continue;
                    if (item.Type == AcMenuItemType.acMenuSeparator) Console.WriteLine("    ----");
                    else Console.WriteLine("    {0}    [{1}]", item.Label, item.Macro);
                }
            }
            if (label.Length == 0) return;
            AcadPopupMenuItem clicked = items.FirstOrDefault(i => i.Type == AcMenuItemType.acMenuItem && i.Label.Replace("&", "").Equals(label, StringComparison.OrdinalIgnoreCase));
            if (clicked == null) Console.WriteLine("No menu item \"" + label + "\".");
            else doc.Pending += clicked.Macro.Replace("^C", "").Replace(';', '\n');
        }

        private static void Context(Document doc, string rest)
        {
            string[] parts = rest.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            long handle;
            ObjectId id = ObjectId.Null;
            if (parts.Length == 0 || !long.TryParse(parts[0], System.Globalization.NumberStyles.HexNumber, null, out handle)
                || !doc.Database.TryGetObjectId(new Handle(handle), out id) || id.IsErased || !(id.Object is Entity))
            {
                Console.WriteLine("No entity with handle " + (parts.Length == 0 ? "" : parts[0]) + ".");
                return;
            }
            doc.PickFirst = new[] { id };
            List<Autodesk.AutoCAD.Windows.MenuItem> items = AcadApp.ContextMenuItems((Entity)id.Object);
            if (parts.Length == 1)
            {
                foreach (var item in items) Console.WriteLine("    " + item.Text);
                return;
            }
            var picked = items.FirstOrDefault(i => i.Text.Equals(parts[1].Trim(), StringComparison.OrdinalIgnoreCase));
            if (picked == null) Console.WriteLine("No context menu item \"" + parts[1].Trim() + "\".");
            else Invoke(picked.OnClick);
        }
    }

    // reads the standard input on a thread of its own, so that palette windows are kept responsive while the command line waits
    internal class PumpingReader : TextReader
    {
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public PumpingReader(TextReader input)
        {
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();
        }

        public override string ReadLine()
        {
            string line;
            while (!lines.TryTake(out line, 20))
            {
                if (lines.IsCompleted) return null;
                if (System.Windows.Forms.Application.OpenForms.Count > 0) System.Windows.Forms.Application.DoEvents();
            }
            return line;
        }
    }
}
