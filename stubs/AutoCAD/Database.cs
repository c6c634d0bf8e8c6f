// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): the drawing database, its object table and transactions, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.Runtime;
using AcException = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Keeps a drawing database in memory as a handle-keyed map of objects, each reached through an
    /// ObjectId that wraps the object itself. Transactions stack on the TransactionManager and
    /// snapshot an object's fields by reflection when it is first opened for write. An abort
    /// restores those snapshots and drops created objects, while a nested commit hands its undo
    /// data up to the parent. Symbol tables, dictionaries, groups and the block copy methods
    /// (Insert, Wblock, WblockCloneObjects) all add objects through Database.AddObject and its
    /// handle counter.
    /// </summary>
    public enum OpenMode { ForRead = 0, ForWrite = 1, ForNotify = 2 }

    public enum DuplicateRecordCloning { Ignore = 1, Replace = 2, MangleName = 4 }

    public enum DwgVersion { AC1027 = 31 }

    public delegate void ObjectErasedEventHandler(object sender, ObjectErasedEventArgs e);

    public class ObjectErasedEventArgs : EventArgs
    {
        public ObjectErasedEventArgs(DBObject dbo, bool erased) { DBObject = dbo; Erased = erased; }
        public DBObject DBObject { get; }
        public bool Erased { get; }
    }

    public struct Handle
    {
        public Handle(long value) { Value = value; }
        public long Value { get; }
        public override string ToString() { return Value.ToString("X"); }
    }

    public struct ObjectId
    {
        internal readonly DBObject Object;

        internal ObjectId(DBObject o) { Object = o; }

        public static ObjectId Null { get { return new ObjectId(); } }
        public bool IsNull { get { return Object == null; } }
        public bool IsValid { get { return Object != null && Object.Database != null; } }
        public bool IsErased { get { return Object != null && Object.IsErased; } }
        public Database Database { get { return Object == null ? null : Object.Database; } }
        public Handle Handle { get { return Object == null ? new Handle() : Object.Handle; } }

        public DBObject GetObject(OpenMode mode)
        {
            Transaction top = Database == null ? null : Database.TransactionManager.TopTransaction;
            if (top == null) throw new AcException(ErrorStatus.NoActiveTransactions);
            return top.GetObject(this, mode);
        }

        public static bool operator ==(ObjectId a, ObjectId b) { return a.Object == b.Object; }
        public static bool operator !=(ObjectId a, ObjectId b) { return a.Object != b.Object; }
        public override bool Equals(object obj) { return obj is ObjectId && this == (ObjectId)obj; }
        public override int GetHashCode() { return Object == null ? 0 : Object.GetHashCode(); }
        /// <summary>
        /// In this stub the text is the handle in decimal, whereas AutoCAD prints the object's
        /// internal id number, so the two strings differ.
        /// </summary>
        public override string ToString() { return "(" + Handle.Value + ")"; }
    }

    public class ObjectIdCollection : Collection<ObjectId>
    {
        public ObjectIdCollection() { }
        public ObjectIdCollection(ObjectId[] ids) { foreach (ObjectId id in ids) Add(id); }
    }

    public class DBObjectCollection : Collection<DBObject> { }

    public class IdMapping : DisposableWrapper { }

    public class HostApplicationServices
    {
        private static Database working;

        public static Database WorkingDatabase
        {
            get { return working ?? Application.DocumentManager.MdiActiveDocument.Database; }
            set { working = value; }
        }
    }

    public sealed class Database : DisposableWrapper
    {
        private readonly Dictionary<long, DBObject> objects = new Dictionary<long, DBObject>();
        private long nextHandle = 1;

        /// <summary>
        /// The stub ignores noDocument, which AutoCAD uses to decide whether the new database is
        /// tied to the current document.
        /// </summary>
        public Database(bool buildDefaultDrawing, bool noDocument)
        {
            TransactionManager = new TransactionManager(this);
            if (!buildDefaultDrawing) return;
            var nod = new DBDictionary();
            NamedObjectsDictionaryId = AddObject(nod, ObjectId.Null);
            GroupDictionaryId = nod.SetAt("ACAD_GROUP", new DBDictionary());
            var blocks = new BlockTable();
            BlockTableId = AddObject(blocks, ObjectId.Null);
            CurrentSpaceId = blocks.Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace });
            blocks.Add(new BlockTableRecord { Name = BlockTableRecord.PaperSpace });
            var layers = new LayerTable();
            LayerTableId = AddObject(layers, ObjectId.Null);
            Clayer = layers.Add(new LayerTableRecord { Name = "0" });
            var linetypes = new LinetypeTable();
            LinetypeTableId = AddObject(linetypes, ObjectId.Null);
            foreach (string name in new[] { "ByBlock", "ByLayer", "Continuous" })
                linetypes.Add(new LinetypeTableRecord { Name = name });
            var styles = new TextStyleTable();
            TextStyleTableId = AddObject(styles, ObjectId.Null);
            Textstyle = styles.Add(new TextStyleTableRecord { Name = "Standard", FileName = "txt" });
            var apps = new RegAppTable();
            RegAppTableId = AddObject(apps, ObjectId.Null);
            apps.Add(new RegAppTableRecord { Name = "ACAD" });
            foreach (DBObject o in objects.Values) o.WriteOpen = false;
        }

        public TransactionManager TransactionManager { get; }
        public event ObjectErasedEventHandler ObjectErased;
        /// <summary>
        /// In this stub this is always empty, while AutoCAD gives the path of the file the database
        /// was read from or saved to.
        /// </summary>
        public string Filename { get; } = "";
        public ObjectId BlockTableId { get; }
        public ObjectId LayerTableId { get; }
        public ObjectId LinetypeTableId { get; }
        public ObjectId TextStyleTableId { get; }
        public ObjectId RegAppTableId { get; }
        public ObjectId NamedObjectsDictionaryId { get; }
        public ObjectId GroupDictionaryId { get; }
        public ObjectId CurrentSpaceId { get; }
        public ObjectId Clayer { get; set; }
        public ObjectId Textstyle { get; set; }
        public ObjectId Dimstyle { get; set; }
        public int Dimdec { get; set; } = 4;
        public int Dimadec { get; set; }

        public bool TryGetObjectId(Handle handle, out ObjectId id)
        {
            DBObject o;
            id = objects.TryGetValue(handle.Value, out o) ? o.ObjectId : ObjectId.Null;
            return !id.IsNull;
        }

        internal ObjectId AddObject(DBObject o, ObjectId owner)
        {
            if (o.Database != null) throw new AcException(ErrorStatus.AlreadyInDb);
            o.Database = this;
            o.Handle = new Handle(nextHandle++);
            o.OwnerId = owner;
            o.WriteOpen = true;
            objects.Add(o.Handle.Value, o);
            TransactionManager.Added(o);
            foreach (DBObject child in o.Children()) AddObject(child, o.ObjectId);
            return o.ObjectId;
        }

        internal void OnObjectErased(DBObject o, bool erased)
        {
            if (ObjectErased != null) ObjectErased(this, new ObjectErasedEventArgs(o, erased));
        }

        internal void RemoveObject(DBObject o)
        {
            objects.Remove(o.Handle.Value);
            o.Database = null;
        }

        internal T Get<T>(ObjectId id) where T : DBObject { return (T)id.Object; }

        // the entities of all blocks, or only of model space and the layouts
        internal IEnumerable<Entity> AllEntities(bool layoutsOnly)
        {
            return objects.Values.OfType<Entity>().Where(e => !e.IsErased && e.OwnerId.Object is BlockTableRecord
                && (!layoutsOnly || ((BlockTableRecord)e.OwnerId.Object).Name.StartsWith("*"))).OrderBy(e => e.Handle.Value).ToList();
        }

        // the ids of the collection that nothing in the drawing refers to
        public void Purge(ObjectIdCollection ids)
        {
            var used = new HashSet<ObjectId> { Clayer, Textstyle, CurrentSpaceId };
            foreach (Entity e in AllEntities(false))
            {
                used.Add(e.LayerId);
                used.Add(e.LinetypeId);
                var r = e as BlockReference;
                if (r != null) used.Add(r.BlockTableRecord);
                var t = e as DBText;
                if (t != null) used.Add(t.TextStyleId);
            }
            foreach (SymbolTableRecord r in objects.Values.OfType<SymbolTableRecord>())
                if (r.Name == "0" || r.Name.StartsWith("*") || r is LinetypeTableRecord && r.Name.StartsWith("By")) used.Add(r.ObjectId);
            foreach (ObjectId id in ids.Where(used.Contains).ToList()) ids.Remove(id);
        }

        /// <summary>
        /// This stub does nothing here, while AutoCAD recomputes the drawing extents (EXTMIN and
        /// EXTMAX) from its entities.
        /// </summary>
        public void UpdateExt(bool bestFit) { }

        /// <summary>
        /// This stub always throws and loads nothing, unlike AutoCAD, which reads the DWG file into
        /// this database.
        /// </summary>
        public void ReadDwgFile(string fileName, FileShare mode, bool allowCPConversion, string password)
        {
            throw new AcException(ErrorStatus.NotImplementedYet, "The stand-in keeps drawings in memory and reads no DWG files");
        }

        /// <summary>
        /// This stub does nothing here, while AutoCAD loads every object still left in the file and
        /// closes it when closeFile is true.
        /// </summary>
        public void CloseInput(bool closeFile) { }

        public void Save() { SaveAs(Filename, DwgVersion.AC1027); }

        /// <summary>
        /// This stub always throws and writes no file, unlike AutoCAD, which saves the drawing in
        /// the given DWG version.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            throw new AcException(ErrorStatus.NotImplementedYet, "The stand-in keeps drawings in memory and writes no DWG files");
        }

        public void SaveAs(string fileName, bool bBakAndRename, DwgVersion version, SecurityParameters security)
        {
            SaveAs(fileName, version);
        }

        // a block definition named blockName holding copies of the source's model space
        public ObjectId Insert(string blockName, Database source, bool preserveSourceDatabase)
        {
            var blocks = Get<BlockTable>(BlockTableId);
            var block = new BlockTableRecord { Name = blockName };
            ObjectId id = blocks.AddRecord(block);
            CopyEntities(source.ModelSpace().Entities(), block, Matrix3d.Identity);
            return id;
        }

        public void Insert(Matrix3d transform, Database source, bool preserveSourceDatabase)
        {
            CopyEntities(source.ModelSpace().Entities(), ModelSpace(), transform);
        }

        public Database Wblock(ObjectIdCollection ids, Point3d basePoint)
        {
            var target = new Database(true, true);
            Wblock(target, ids, basePoint, DuplicateRecordCloning.Replace);
            return target;
        }

        /// <summary>
        /// The stub ignores cloning, so existing records in the target are never replaced or
        /// renamed as AutoCAD would do for the chosen DuplicateRecordCloning.
        /// </summary>
        public void Wblock(Database target, ObjectIdCollection ids, Point3d basePoint, DuplicateRecordCloning cloning)
        {
            target.CopyEntities(ids.Select(id => id.Object).OfType<Entity>(), target.ModelSpace(), Matrix3d.Displacement(Point3d.Origin - basePoint));
        }

        /// <summary>
        /// The stub leaves mapping empty and ignores deferTranslation, whereas AutoCAD records each
        /// source and clone id pair in the IdMapping.
        /// </summary>
        public void WblockCloneObjects(ObjectIdCollection ids, ObjectId owner, IdMapping mapping, DuplicateRecordCloning cloning, bool deferTranslation)
        {
            Database target = owner.Database;
            var block = owner.Object as BlockTableRecord;
            if (block != null)
            {
                target.CopyEntities(ids.Select(id => id.Object).OfType<Entity>(), block, Matrix3d.Identity);
                return;
            }
            // records of another symbol table are copied by name
            if (!(owner.Object is BlockTable))
            {
                var table = target.Get<SymbolTable>(owner);
                foreach (SymbolTableRecord source in ids.Select(id => id.Object).OfType<SymbolTableRecord>())
                    if (!table.Has(source.Name)) table.AddRecord((SymbolTableRecord)source.Clone());
                return;
            }
            var blocks = target.Get<BlockTable>(owner);
            foreach (BlockTableRecord source in ids.Select(id => id.Object).OfType<BlockTableRecord>())
            {
                string name = source.Name;
                BlockTableRecord copy;
                if (blocks.Has(name) && cloning == DuplicateRecordCloning.Replace)
                {
                    copy = target.Get<BlockTableRecord>(blocks[name]);
                    foreach (Entity old in copy.Entities().ToList()) { old.UpgradeOpen(); old.Erase(); }
                }
                else
                {
                    copy = new BlockTableRecord { Name = blocks.Has(name) ? "$0$" + name : name, Origin = source.Origin };
                    blocks.AddRecord(copy);
                }
                target.CopyEntities(source.Entities(), copy, Matrix3d.Identity);
            }
        }

        internal BlockTableRecord ModelSpace()
        {
            return Get<BlockTableRecord>(Get<BlockTable>(BlockTableId)[BlockTableRecord.ModelSpace]);
        }

        // copies entities into a block of this database, keeping their layers and linetypes by name
        private void CopyEntities(IEnumerable<Entity> entities, BlockTableRecord block, Matrix3d transform)
        {
            var layers = Get<LayerTable>(LayerTableId);
            var linetypes = Get<LinetypeTable>(LinetypeTableId);
            foreach (Entity e in entities.ToList())
            {
                string layer = e.Layer, linetype = e.Linetype;
                var copy = (Entity)e.Clone();
                if (!layers.Has(layer)) layers.AddRecord(new LayerTableRecord { Name = layer });
                copy.LayerId = layers[layer];
                copy.LinetypeId = linetypes.Has(linetype) ? linetypes[linetype] : ObjectId.Null;
                copy.TransformBy(transform);
                block.AddEntity(copy);
            }
        }
    }

    public class TransactionManager
    {
        private readonly Database database;

        internal TransactionManager(Database database) { this.database = database; }

        public Transaction TopTransaction { get; private set; }

        public int NumberOfActiveTransactions
        {
            get { int n = 0; for (Transaction t = TopTransaction; t != null; t = t.Parent) n++; return n; }
        }

        public Transaction StartTransaction()
        {
            return TopTransaction = new Transaction(this, TopTransaction);
        }

        internal void Ended(Transaction t) { TopTransaction = t.Parent; }

        internal void Added(DBObject o)
        {
            if (TopTransaction != null) TopTransaction.Created.Add(o);
        }
    }

    public class Transaction : DisposableWrapper
    {
        private readonly TransactionManager manager;
        private readonly Dictionary<DBObject, DBObject> undo = new Dictionary<DBObject, DBObject>();
        private readonly HashSet<DBObject> opened = new HashSet<DBObject>();
        internal readonly HashSet<DBObject> Created = new HashSet<DBObject>();
        private bool ended;

        internal Transaction(TransactionManager manager, Transaction parent)
        {
            this.manager = manager;
            Parent = parent;
        }

        internal Transaction Parent { get; }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.IsNull) throw new AcException(ErrorStatus.NullObjectId);
            DBObject o = id.Object;
            if (o.Database == null) throw new AcException(ErrorStatus.NotInDatabase);
            if (o.IsErased && !openErased) throw new AcException(ErrorStatus.WasErased);
            opened.Add(o);
            if (mode == OpenMode.ForWrite) OpenForWrite(o);
            return o;
        }

        internal void OpenForWrite(DBObject o)
        {
            opened.Add(o);
            if (!undo.ContainsKey(o) && !Created.Contains(o)) undo.Add(o, o.Copy());
            o.WriteOpen = true;
        }

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add) Created.Add(obj);
            else Created.Remove(obj);
        }

        public void Commit() { End(true); }

        public void Abort() { End(false); }

        public override void Dispose()
        {
            if (!ended) Abort();
        }

        private void End(bool commit)
        {
            if (ended) throw new AcException(ErrorStatus.InvalidInput, "The transaction has ended");
            if (manager.TopTransaction != this) throw new AcException(ErrorStatus.InvalidInput, "A nested transaction is still active");
            ended = true;
            manager.Ended(this);
            if (!commit)
            {
                foreach (var kv in undo) kv.Key.Restore(kv.Value);
                foreach (DBObject o in Created.Where(o => o.Database != null)) o.Database.RemoveObject(o);
            }
            if (Parent != null)
            {
                foreach (var kv in undo)
                    if (!Parent.undo.ContainsKey(kv.Key) && !Parent.Created.Contains(kv.Key)) Parent.undo.Add(kv.Key, kv.Value);
                if (commit) Parent.Created.UnionWith(Created);
                Parent.opened.UnionWith(opened);
                return;
            }
            foreach (DBObject o in opened.Concat(Created)) o.WriteOpen = false;
        }
    }

    public class DBObject : Drawable
    {
        private ObjectId owner;
        private bool erased;
        private List<TypedValue> xdata = new List<TypedValue>();
        private List<ObjectId> reactors = new List<ObjectId>();

        // set while the object is open for write; objects that are not in a database are always writable
        internal bool WriteOpen;

        public Database Database { get; internal set; }
        public Handle Handle { get; internal set; }
        public ObjectId ObjectId { get { return Database == null ? ObjectId.Null : new ObjectId(this); } }
        public override ObjectId Id { get { return ObjectId; } }
        public ObjectId OwnerId { get { return owner; } internal set { owner = value; } }
        public bool IsErased { get { return erased; } }
        public bool IsWriteEnabled { get { return Database == null || WriteOpen; } }

        // the COM object of the entity: the stand-in answers its properties by name itself
        public object AcadObject { get { return this; } }

        internal Database DatabaseOrWorking { get { return Database ?? HostApplicationServices.WorkingDatabase; } }

        protected void AssertWriteEnabled()
        {
            if (!IsWriteEnabled) throw new AcException(ErrorStatus.NotOpenForWrite);
        }

        public void UpgradeOpen()
        {
            if (Database == null || WriteOpen) return;
            Transaction top = Database.TransactionManager.TopTransaction;
            if (top != null) top.OpenForWrite(this);
            else WriteOpen = true;
        }

        public void DowngradeOpen()
        {
            if (Database != null) WriteOpen = false;
        }

        public void Erase() { Erase(true); }

        public virtual void Erase(bool erasing)
        {
            AssertWriteEnabled();
            erased = erasing;
            if (Database != null) Database.OnObjectErased(this, erasing);
        }

        // XData as AutoCAD keeps it: one group per registered application, each starting with (1001, name)
        public ResultBuffer XData
        {
            get { return xdata.Count == 0 ? null : new ResultBuffer(xdata.ToArray()); }
            set
            {
                AssertWriteEnabled();
                TypedValue[] values = value == null ? new TypedValue[0] : value.AsArray();
                if (values.Length > 0 && values[0].TypeCode != (short)DxfCode.ExtendedDataRegAppName)
                    throw new AcException(ErrorStatus.BadDxfSequence);
                var apps = (RegAppTable)DatabaseOrWorking.RegAppTableId.Object;
                for (int i = 0; i < values.Length;)
                {
                    string app = (string)values[i].Value;
                    if (!apps.Has(app)) throw new AcException(ErrorStatus.RegAppIdNotFound);
                    int end = i + 1;
                    while (end < values.Length && values[end].TypeCode != (short)DxfCode.ExtendedDataRegAppName) end++;
                    RemoveXData(app);
                    if (end > i + 1) xdata.AddRange(values.Skip(i).Take(end - i).Select(Stored));
                    i = end;
                }
            }
        }

        // a value left empty is kept as its group code's empty value, as AutoCAD reads it back
        private static TypedValue Stored(TypedValue v)
        {
            if (v.Value != null) return v;
            switch ((DxfCode)v.TypeCode)
            {
                case DxfCode.ExtendedDataAsciiString: return new TypedValue(v.TypeCode, "");
                case DxfCode.ExtendedDataReal: return new TypedValue(v.TypeCode, 0.0);
                case DxfCode.ExtendedDataInteger16: return new TypedValue(v.TypeCode, (short)0);
                case DxfCode.ExtendedDataInteger32: return new TypedValue(v.TypeCode, 0);
                default: return v;
            }
        }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            int start = FindXData(appName);
            if (start < 0) return null;
            var rb = new ResultBuffer(xdata[start]);
            for (int i = start + 1; i < xdata.Count && xdata[i].TypeCode != (short)DxfCode.ExtendedDataRegAppName; i++) rb.Add(xdata[i]);
            return rb;
        }

        private int FindXData(string appName)
        {
            return xdata.FindIndex(v => v.TypeCode == (short)DxfCode.ExtendedDataRegAppName && string.Equals((string)v.Value, appName, StringComparison.OrdinalIgnoreCase));
        }

        private void RemoveXData(string appName)
        {
            int start = FindXData(appName);
            if (start < 0) return;
            int end = start + 1;
            while (end < xdata.Count && xdata[end].TypeCode != (short)DxfCode.ExtendedDataRegAppName) end++;
            xdata.RemoveRange(start, end - start);
        }

        public ObjectIdCollection GetPersistentReactorIds()
        {
            return new ObjectIdCollection(reactors.ToArray());
        }

        internal void AddReactor(ObjectId id) { if (!reactors.Contains(id)) reactors.Add(id); }

        internal void RemoveReactor(ObjectId id) { reactors.Remove(id); }

        // objects that belong to this one and join the database with it (vertices, attributes)
        internal virtual IEnumerable<DBObject> Children() { return Enumerable.Empty<DBObject>(); }

        // a copy of this object outside any database
        public virtual object Clone()
        {
            DBObject c = Copy();
            c.Database = null;
            c.Handle = new Handle();
            c.owner = ObjectId.Null;
            c.reactors = new List<ObjectId>();
            foreach (FieldInfo f in Fields(GetType()))
            {
                var children = f.GetValue(c) as IList;
                if (children != null && children.GetType().IsGenericType && typeof(DBObject).IsAssignableFrom(children.GetType().GetGenericArguments()[0]))
                    for (int i = 0; i < children.Count; i++) children[i] = ((DBObject)children[i]).Clone();
            }
            return c;
        }

        internal DBObject Copy()
        {
            var c = (DBObject)MemberwiseClone();
            CopyFields(this, c);
            return c;
        }

        internal void Restore(DBObject snapshot) { CopyFields(snapshot, this); }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (Type t = type; t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // a field by field copy, with lists copied
        private static void CopyFields(object from, object to)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                object v = f.GetValue(from);
                if (v is IList && v.GetType().IsGenericType) v = Activator.CreateInstance(v.GetType(), v);
                f.SetValue(to, v);
            }
        }
    }

    public abstract class SymbolTable : DBObject, IEnumerable<ObjectId>
    {
        private List<ObjectId> records = new List<ObjectId>();

        public bool Has(string name) { return Find(name) != null; }

        public ObjectId this[string name]
        {
            get
            {
                SymbolTableRecord r = Find(name);
                if (r == null) throw new AcException(ErrorStatus.KeyNotFound, name);
                return r.ObjectId;
            }
        }

        public ObjectId Add(SymbolTableRecord record)
        {
            AssertWriteEnabled();
            return AddRecord(record);
        }

        internal ObjectId AddRecord(SymbolTableRecord record)
        {
            if (Database == null) throw new AcException(ErrorStatus.NotInDatabase);
            if (string.IsNullOrEmpty(record.Name)) throw new AcException(ErrorStatus.InvalidInput, "Empty name");
            if (Has(record.Name)) throw new AcException(ErrorStatus.DuplicateRecordName, record.Name);
            ObjectId id = Database.AddObject(record, ObjectId);
            records.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return records.Where(id => !id.IsErased).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        private SymbolTableRecord Find(string name)
        {
            return records.Select(id => (SymbolTableRecord)id.Object)
                .FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public abstract class SymbolTableRecord : DBObject
    {
        private string name;

        public string Name
        {
            get { return name; }
            set
            {
                AssertWriteEnabled();
                if (value == null || value.IndexOfAny("<>/\\\":;?*|,=`".ToCharArray(), value.StartsWith("*") ? 1 : 0) >= 0)
                    throw new AcException(ErrorStatus.InvalidInput, "Invalid symbol name: " + value);
                name = value;
            }
        }
    }

    public class BlockTable : SymbolTable { }

    public class LayerTable : SymbolTable { }

    public class RegAppTable : SymbolTable { }

    public class TextStyleTable : SymbolTable { }

    public class LinetypeTable : SymbolTable { }

    public class RegAppTableRecord : SymbolTableRecord { }

    public class LinetypeTableRecord : SymbolTableRecord { }

    public class ViewTableRecord : SymbolTableRecord
    {
        public Point2d CenterPoint { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable<ObjectId>
    {
        public const string ModelSpace = "*Model_Space";
        public const string PaperSpace = "*Paper_Space";
        private List<ObjectId> entities = new List<ObjectId>();
        private ObjectId drawOrder;

        public Point3d Origin { get; set; }

        public ObjectId AppendEntity(Entity entity)
        {
            AssertWriteEnabled();
            return AddEntity(entity);
        }

        internal ObjectId AddEntity(Entity entity)
        {
            if (Database == null) throw new AcException(ErrorStatus.NotInDatabase);
            entity.SetDefaults(Database);
            ObjectId id = Database.AddObject(entity, ObjectId);
            entities.Add(id);
            return id;
        }

        public IEnumerator<ObjectId> GetEnumerator()
        {
            return entities.Where(id => !id.IsErased).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal IEnumerable<Entity> Entities()
        {
            return entities.Where(id => !id.IsErased).Select(id => (Entity)id.Object);
        }

        public ObjectId DrawOrderTableId
        {
            get
            {
                if (drawOrder.IsNull) drawOrder = Database.AddObject(new DrawOrderTable(), ObjectId);
                return drawOrder;
            }
        }

        internal List<ObjectId> EntityIds { get { return entities; } }
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        private Colors.Color color = Colors.Color.FromColorIndex(Colors.ColorMethod.ByAci, 7);
        private bool isOff, isFrozen, isLocked, isHidden;
        private ObjectId linetype;

        public Colors.Color Color { get { return color; } set { AssertWriteEnabled(); color = value; } }
        public bool IsOff { get { return isOff; } set { AssertWriteEnabled(); isOff = value; } }
        public bool IsFrozen { get { return isFrozen; } set { AssertWriteEnabled(); isFrozen = value; } }
        public bool IsLocked { get { return isLocked; } set { AssertWriteEnabled(); isLocked = value; } }
        public bool IsHidden { get { return isHidden; } set { AssertWriteEnabled(); isHidden = value; } }

        public ObjectId LinetypeObjectId
        {
            get { return linetype.IsNull && Database != null ? Database.Get<LinetypeTable>(Database.LinetypeTableId)["Continuous"] : linetype; }
            set { AssertWriteEnabled(); linetype = value; }
        }
    }

    public class TextStyleTableRecord : SymbolTableRecord
    {
        public double TextSize { get; set; }
        public double XScale { get; set; } = 1;
        public string FileName { get; set; } = "";
        public string BigFontFileName { get; set; } = "";
        public bool IsShapeFile { get; set; }
        public FontDescriptor Font { get; set; }
    }

    public struct DBDictionaryEntry
    {
        public DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    public class DBDictionary : DBObject, IEnumerable<DBDictionaryEntry>
    {
        private List<DBDictionaryEntry> entries = new List<DBDictionaryEntry>();

        private int IndexOf(string key)
        {
            return entries.FindIndex(e => !e.Value.IsErased && string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase));
        }

        public int Count { get { return entries.Count(e => !e.Value.IsErased); } }

        public bool Contains(string key) { return IndexOf(key) >= 0; }

        public bool Contains(ObjectId id) { return entries.Any(e => e.Value == id && !id.IsErased); }

        public ObjectId GetAt(string key)
        {
            int i = IndexOf(key);
            if (i < 0) throw new AcException(ErrorStatus.KeyNotFound, key);
            return entries[i].Value;
        }

        public ObjectId SetAt(string key, DBObject value)
        {
            AssertWriteEnabled();
            if (Database == null) throw new AcException(ErrorStatus.NotInDatabase);
            int i = IndexOf(key);
            if (i >= 0)
            {
                DBObject old = entries[i].Value.Object;
                if (old == value) return value.ObjectId;
                old.UpgradeOpen();
                old.Erase();
                entries.RemoveAt(i);
            }
            ObjectId id = value.Database == null ? Database.AddObject(value, ObjectId) : value.ObjectId;
            value.OwnerId = ObjectId;
            entries.Add(new DBDictionaryEntry(key, id));
            entries.Sort((a, b) => string.Compare(a.Key, b.Key, StringComparison.OrdinalIgnoreCase));
            return id;
        }

        public ObjectId Remove(string key)
        {
            AssertWriteEnabled();
            ObjectId id = GetAt(key);
            entries.RemoveAt(IndexOf(key));
            return id;
        }

        internal string KeyOf(ObjectId id)
        {
            return entries.FirstOrDefault(e => e.Value == id).Key;
        }

        internal void Rename(ObjectId id, string key)
        {
            AssertWriteEnabled();
            if (Contains(key)) throw new AcException(ErrorStatus.DuplicateKey, key);
            int i = entries.FindIndex(e => e.Value == id);
            entries[i] = new DBDictionaryEntry(key, id);
        }

        public IEnumerator<DBDictionaryEntry> GetEnumerator()
        {
            return entries.Where(e => !e.Value.IsErased).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Xrecord : DBObject
    {
        private ResultBuffer data;

        public ResultBuffer Data
        {
            get { return data == null ? null : new ResultBuffer(data.AsArray()); }
            set { AssertWriteEnabled(); data = value == null ? null : new ResultBuffer(value.AsArray()); }
        }
    }

    public class Group : DBObject
    {
        private List<ObjectId> members = new List<ObjectId>();
        private bool selectable = true;

        public string Name
        {
            get { var d = OwnerId.Object as DBDictionary; return d == null ? "" : d.KeyOf(ObjectId); }
            set { AssertWriteEnabled(); ((DBDictionary)OwnerId.Object).Rename(ObjectId, value); }
        }

        public bool Selectable { get { return selectable; } set { AssertWriteEnabled(); selectable = value; } }

        public void Append(ObjectId id)
        {
            AssertWriteEnabled();
            if (members.Contains(id)) throw new AcException(ErrorStatus.DuplicateKey);
            members.Add(id);
            id.Object.AddReactor(ObjectId);
        }

        public void Remove(ObjectId id)
        {
            AssertWriteEnabled();
            if (!members.Remove(id)) throw new AcException(ErrorStatus.NotInGroup);
            id.Object.RemoveReactor(ObjectId);
        }

        public bool Has(Entity entity) { return members.Contains(entity.ObjectId); }

        public ObjectId[] GetAllEntityIds() { return members.Where(id => !id.IsErased).ToArray(); }

        public override void Erase(bool erasing)
        {
            base.Erase(erasing);
            foreach (ObjectId id in members)
                if (erasing) id.Object.RemoveReactor(ObjectId);
                else id.Object.AddReactor(ObjectId);
        }
    }

    public class DrawOrderTable : DBObject
    {
        /// <summary>
        /// Moving ids in this list changes the order in which the block enumerates its entities.
        /// AutoCAD keeps draw order separately, so its block iteration order is not changed by
        /// these calls.
        /// </summary>
        private List<ObjectId> Order { get { return ((BlockTableRecord)OwnerId.Object).EntityIds; } }

        public void MoveToTop(ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            foreach (ObjectId id in ids) { Order.Remove(id); Order.Add(id); }
        }

        public void MoveToBottom(ObjectIdCollection ids)
        {
            AssertWriteEnabled();
            foreach (ObjectId id in ids.Reverse()) { Order.Remove(id); Order.Insert(0, id); }
        }
    }

    public class SecurityParameters
    {
        /// <summary>
        /// The stub keeps none of these arguments, so a SaveAs given these parameters encrypts or
        /// signs nothing. In AutoCAD they carry the password and signing settings that SaveAs
        /// applies.
        /// </summary>
        public SecurityParameters(string password, string provider, string certSubject, string certIssuer, string certSerialNumber, string comment, string timeServer, SecurityActions flags, SecurityAlgorithm algorithm, uint keyLength, uint providerType) { }
    }

    public enum SecurityActions { EncryptData = 1 }

    public enum SecurityAlgorithm { Rc4 = 26625 }
}
