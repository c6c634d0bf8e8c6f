// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Runtime, GraphicsInterface, Internal): the plug-in attributes, errors and the progress meter.
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Runtime
{
    public class DisposableWrapper : IDisposable
    {
        /// <summary>
        /// Always zero, and Dispose does nothing, as no native object stands behind the wrapper; in
        /// AutoCAD the pointer leads to the native object and Dispose releases it.
        /// </summary>
        public IntPtr UnmanagedObject { get { return IntPtr.Zero; } }
        public virtual void Dispose() { }
    }

    public class RXObject : DisposableWrapper
    {
        private static readonly Dictionary<Type, RXClass> classes = new Dictionary<Type, RXClass>();

        public static RXClass GetClass(Type type)
        {
            RXClass c;
            if (!classes.TryGetValue(type, out c)) classes.Add(type, c = new RXClass(type));
            return c;
        }
    }

    public class RXClass : RXObject
    {
        internal RXClass(Type type) { Type = type; }
        internal Type Type { get; }
        public bool IsDerivedFrom(RXClass other) { return other.Type.IsAssignableFrom(Type); }
    }

    public enum ErrorStatus
    {
        OK = 0, InvalidInput, InvalidIndex, NotApplicable, KeyNotFound, DuplicateKey, DuplicateRecordName, NullObjectId,
        WasErased, NotOpenForWrite, NoActiveTransactions, NotInDatabase, AlreadyInDb, NullExtents, BadDxfSequence,
        RegAppIdNotFound, NotInGroup, FileNotFound, NotImplementedYet
    }

    // AutoCAD's exception: its message is the error status, as "eKeyNotFound"
    public class Exception : System.Exception
    {
        public Exception(ErrorStatus status) : this(status, null) { }

        public Exception(ErrorStatus status, string detail) : base("e" + status + (detail == null ? "" : ": " + detail))
        {
            ErrorStatus = status;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    // the progress meter of the status bar: the console shows its label
    public class ProgressMeter : DisposableWrapper
    {
        public void Start(string displayString) { Console.WriteLine(displayString); }
        /// <summary>
        /// SetLimit, MeterProgress and Stop do nothing, so the console shows only the label, where
        /// AutoCAD sets, advances and removes the bar.
        /// </summary>
        public void SetLimit(int max) { }
        public void MeterProgress() { }
        public void Stop() { }
    }

    public static class Interop
    {
        /// <summary>
        /// Does nothing here; AutoCAD binds the wrapper to the native object.
        /// </summary>
        public static void AttachUnmanagedObject(DisposableWrapper wrapper, IntPtr unmanagedPointer, bool autoDelete) { }
    }

    [Flags]
    public enum CommandFlags { Modal = 0, UsePickSet = 2 }

    // a command of the plug-in, run by its global name at the command line
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(globalName, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) { GlobalName = globalName; Flags = flags; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public abstract class Drawable : Runtime.RXObject
    {
        public abstract ObjectId Id { get; }
    }

    public struct FontDescriptor
    {
        public FontDescriptor(string typeFace, bool bold, bool italic, int characterSet, int pitchAndFamily) { }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    // the progress bar of AutoCAD's status bar, shown on the console
    public static class Utils
    {
        private static string label;
        private static int max;

        public static void SetApplicationStatusBarProgressMeter(string text, int minPos, int maxPos) { label = text; max = maxPos; }
        public static void SetApplicationStatusBarProgressMeter(int pos) { Console.WriteLine("{0} {1}/{2}", label, pos, max); }
        public static void RestoreApplicationStatusBar() { label = null; }
    }
}
