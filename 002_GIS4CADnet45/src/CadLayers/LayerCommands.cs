/*
 * Static helpers that read and change the layer table of an AutoCAD drawing and act on entities by
 * layer. Most methods work on HostApplicationServices.WorkingDatabase and open their own
 * transaction, first reading the LayerTable and then the LayerTableRecord found by name; several
 * methods that write also lock the active document first. The entity-level helpers build on
 * SelectEntitiesOnLayer, which feeds BringLayerEntitiesToFront and one branch of IsLayerUnused.
 * GetLayerNames calls IsLayerUnused to drop empty layers. AddLayerToTable is the only method that
 * joins a transaction the caller supplies instead of starting its own.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace CadLayers
{
    /// <summary>
    /// All members are static and no fields are kept, so every call looks the layer up by name
    /// again and shares no state with earlier calls.
    /// </summary>
    class LayerCommands
    {
    /// <summary>
    /// 判断图层是否已经存在
    /// </summary>
    /// <param name="layerName"></param>
    /// <returns></returns>
        static public bool HasLayer(string layerName)
    {
        // The transaction is only read from and never committed; disposing it ends it without
        // changes.
        using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
        {
            LayerTable lt = trans.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForRead) as LayerTable;

            return lt.Has(layerName);
        }
    }

        /// <summary>
        /// 创建图层
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        static public ObjectId EnsureLayer(string layerName, Autodesk.AutoCAD.Colors.Color color = null)
        {
            ObjectId result = ObjectId.Null;

            // The active document is locked for the whole transaction because the layer table is
            // opened for write.
            using (DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument())
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // The table is opened for write even when the layer already exists; in that case
                // nothing is committed, so the open has no effect.
                LayerTable lt = trans.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForWrite) as LayerTable;
                if (!lt.Has(layerName))
                {
                    LayerTableRecord layerTableRecord = new LayerTableRecord();
                    layerTableRecord.Name = layerName;
                    if (color != null)
                    {
                        layerTableRecord.Color = color;
                    }
                    // Add returns the new record's ObjectId, which becomes the result; the record
                    // must still be registered with the transaction before Commit so that it is
                    // kept.
                    result = lt.Add(layerTableRecord);

                    // Add the new layer table record to the transaction.
                    trans.AddNewlyCreatedDBObject(layerTableRecord, true);
                    // Commit happens only on the create branch, because the other branch only
                    // reads an existing id.
                    trans.Commit();
                }
                else
                {
                    // An existing layer keeps its current color even when a color is passed; use
                    // CreateOrUpdateLayer or SetLayerColor to change it.
                    result = lt[layerName];
                }
            }
            return result;
        }

        /// <summary>
        /// 在给定事务中把图层加入数据库
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="trans"></param>
        /// <param name="database"></param>
        /// <param name="color"></param>
        static public void AddLayerToTable(string layerName, Transaction trans,  Database database, Autodesk.AutoCAD.Colors.Color color = null)
        {
            // This method never commits or disposes trans: the caller owns the transaction and
            // must commit it for the new layer to persist. If the layer already exists, nothing
            // changes, including its color.
            LayerTable lt = trans.GetObject(database.LayerTableId, OpenMode.ForWrite) as LayerTable;
            if (!lt.Has(layerName))
            {
                LayerTableRecord layerTableRecord = new LayerTableRecord();
                layerTableRecord.Name = layerName;
                if (color != null)
                {
                    layerTableRecord.Color = color;
                } 
                lt.Add(layerTableRecord);

                // Add the new layer table record to the transaction.
                trans.AddNewlyCreatedDBObject(layerTableRecord, true);
            }
             
        }

        /// <summary>
        /// Creates the layer in the given database or, if it exists, overwrites its color when one
        /// is given. Unlike EnsureLayer it takes no document lock, and it returns no id.
        /// </summary>
        static public void CreateOrUpdateLayer(string layerName, Database database, Autodesk.AutoCAD.Colors.Color color = null)
        {
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(database.LayerTableId, OpenMode.ForWrite) as LayerTable;
                if (!lt.Has(layerName))
                {
                    LayerTableRecord layerTableRecord = new LayerTableRecord();
                    layerTableRecord.Name = layerName;
                    if (color != null)
                    {
                        layerTableRecord.Color = color;
                    }
                    lt.Add(layerTableRecord);

                    // Add the new layer table record to the transaction.
                    trans.AddNewlyCreatedDBObject(layerTableRecord, true);
                }else
                {
                    // Any exception while opening or recoloring the existing record is swallowed,
                    // and the transaction is still committed below.
                    try
                    {
                        LayerTableRecord layerTableRecord = trans.GetObject(lt[layerName], OpenMode.ForWrite) as LayerTableRecord;
                        // A null color leaves the existing layer exactly as it was, so the call is
                        // then a plain existence check that commits nothing new.
                        if (color != null)
                        {
                            layerTableRecord.Color = color;
                        }
                    }
                    catch
                    {

                    }
                }
                // Commit runs on both branches, so a newly created layer and a recolor are saved
                // together in one step.
                trans.Commit();
            }
        }

        /// <summary>
        /// 设置图层颜色
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="color"></param>
        static public void SetLayerColor(string layerName, Autodesk.AutoCAD.Colors.Color color)
        {
            // The lock is released by the explicit Dispose at the end of the method rather than by
            // a using block.
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForWrite) as LayerTable;
                // A missing layer is silently ignored: no layer is created and nothing is
                // committed.
                if (lt.Has(layerName))
                {
                    try
                    {
                        LayerTableRecord layerTableRecord = trans.GetObject(lt[layerName], OpenMode.ForWrite) as LayerTableRecord;
                        if (color != null)
                        {
                            layerTableRecord.Color = color;
                        }
                        // Commit sits inside the try, so if opening the record throws, the color
                        // change is dropped and the exception is not passed on.
                        trans.Commit();
                    }
                    catch
                    {
                    }
                }
            }
            docLock.Dispose();
        }
        /// <summary>
        /// 设置图层是否显示
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="visible"></param>
        static public void SetLayerVisibility(string layerName, bool visible)
        {
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForWrite) as LayerTable;
                if (lt.Has(layerName))
                {
                    try
                    {
                        LayerTableRecord layerTableRecord = trans.GetObject(lt[layerName], OpenMode.ForWrite) as LayerTableRecord;
                        // Showing a layer clears all three flags (off, hidden, frozen) so that it
                        // becomes visible whichever one was set. Hiding it only turns it off;
                        // frozen and hidden states are left as they were.
                        if(visible)
                        {
                            layerTableRecord.IsOff = false;
                            layerTableRecord.IsHidden = false;
                            layerTableRecord.IsFrozen = false;
                        }
                        else
                        {
                            layerTableRecord.IsOff = true;
                        }
                        trans.Commit();
                    }
                    catch { }
                }
            }
            docLock.Dispose();
        }

        /// <summary>
        /// Reads the layer's AutoCAD Color Index. If no layer has that name, it returns the default
        /// of 7.
        /// </summary>
        static public short GetLayerColorIndex(string layerName)
        {
            short colorIndex = 7;

            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForRead) as LayerTable;
                if(lt.Has(layerName))
                {
                    LayerTableRecord layerTableRecord = trans.GetObject(lt[layerName], OpenMode.ForRead) as LayerTableRecord;
                    // For a true-color or by-book color, ColorIndex holds whatever the Color
                    // object reports, not a value chosen here.
                    colorIndex = layerTableRecord.Color.ColorIndex;
                }
            }

            return colorIndex;
        }

        /// <summary>
        /// 使用过滤器获取指定图层的所有对象,不使用模型空间中的迭代搜寻方式，性能高
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        static public ObjectId[] SelectEntitiesOnLayer(string layerName)
        {
            // Starts as an empty array so callers always get a non-null result, even on failure or
            // when nothing matches.
            ObjectId[] result = new ObjectId[0];
            try
            {
                List<Entity> tempList = new List<Entity>(); //用于存放选择的对象
                PromptSelectionResult selectionRes = null;

                // The filter holds a single DXF group-code pair: the LayerName code with the given
                // name. So SelectAll returns only entities on that layer and does not walk model
                // space itself.
                TypedValue[] filList = new TypedValue[] {
                new TypedValue((int)DxfCode.LayerName,layerName) };
                SelectionFilter filter = new SelectionFilter(filList);
                // SelectAll runs on the editor of the active document, not on any database passed
                // elsewhere, and it does not prompt the user.
                selectionRes = AcadApp.DocumentManager.MdiActiveDocument.Editor.SelectAll(filter);

                // Any status other than OK, such as an empty selection, leaves the empty array in
                // place.
                if (selectionRes.Status == PromptStatus.OK)
                {
                    result = selectionRes.Value.GetObjectIds();
                }
                return result;
            }
            catch (System.Exception)
            {
                return result;
            }
        }

        /// <summary>
        /// 删除实体
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        static public bool EraseObjects(ObjectId[] ids)
        {
            // A null array yields false; an empty array commits an empty transaction and yields
            // true.
            if (ids == null)
            {
                return false;
            }
            try
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    foreach (ObjectId id in ids)
                    {
                        // If any id fails to open or is not an Entity, the exception jumps to the
                        // catch before Commit. The transaction then ends uncommitted, so none of
                        // the ids are erased and false is returned.
                        var e = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                        e.Erase(true);
                    }
                    trans.Commit();
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取所有图层
        /// </summary>
        /// <param name="database"></param>
        /// <param name="onOffFrozen">是否包含关闭、隐藏或冻结的图层</param>
        /// <param name="includeEmptyLayers">为false时去除不含要素的图层</param>
        /// <returns></returns>
        static public List<string> GetLayerNames(Database database = null, bool onOffFrozen = true, bool includeEmptyLayers = true)
        {
            // With no database given, it uses whatever Host.PluginSettings.GetWorkingDatabase
            // returns.
            if (database == null)
                database = Host.PluginSettings.GetWorkingDatabase();

            List<string> allLayers = new List<string>();
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId layerId in trans.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable)
                {
                    LayerTableRecord layerTableRecord = trans.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                    // When onOffFrozen is true every layer passes. When it is false, a layer is
                    // skipped if it is off, hidden or frozen; for example, a layer that is only
                    // frozen is dropped.
                    if (onOffFrozen || !(layerTableRecord.IsOff || layerTableRecord.IsHidden || layerTableRecord.IsFrozen))
                    {
                        allLayers.Add(layerTableRecord.Name);
                    }
                }
            }
            // Checking for empty layers costs one Purge call per layer (see IsLayerUnused), so it
            // runs only when asked for.
            if (includeEmptyLayers)
            {
                return allLayers;
            }
            List<string> layersNotEmpty = new List<string>();
            foreach (var layer in allLayers)
            {
                if (!IsLayerUnused(layer, database))
                {
                    layersNotEmpty.Add(layer);
                }
            }
            return layersNotEmpty;
        }

        /// <summary>
        /// 获取图层Id
        /// </summary>
        /// <param name="layerName"></param>
        /// <returns></returns>
        static public ObjectId GetLayerId(string layerName)
        {
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(HostApplicationServices.WorkingDatabase.LayerTableId, OpenMode.ForRead) as LayerTable;

                if (lt.Has(layerName))
                {
                    // Opening the record just to read its Id returns the same value as
                    // lt[layerName]; ObjectId.Null means no such layer exists.
                    return trans.GetObject(lt[layerName], OpenMode.ForRead).Id; 
                }
            }
            return ObjectId.Null;
        }

        /// <summary>
        /// 将图层移到最上面
        /// </summary>
        /// <param name="layerName"></param>
        static public void BringLayerEntitiesToFront(string layerName)
        {
            // Entities are found through the selection filter on the active document, so the ids
            // come from that document's editor.
            ObjectId[] ids = SelectEntitiesOnLayer(layerName);
             
            if(ids != null && ids.Length > 0)
            {
                using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    var pIds = new ObjectIdCollection(ids);

                    BlockTable bt = trans.GetObject(HostApplicationServices.WorkingDatabase.BlockTableId, OpenMode.ForWrite) as BlockTable;

                    // Model space is opened for write only to reach its DrawOrderTable.
                    BlockTableRecord space = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    DrawOrderTable dot = trans.GetObject(space.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
                     
                    // MoveToTop draws all the given entities above every other entity in model
                    // space.
                    dot.MoveToTop(pIds);
                     
                    trans.Commit();
                } 
            }
        }

        static public void UnlockAllLayers()
        {
            Database database = HostApplicationServices.WorkingDatabase;

            // Runs without a document lock and changes every layer in the working database.
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                ObjectIdCollection layerIds = new ObjectIdCollection();

                BlockTable bt = trans.GetObject(database.BlockTableId, OpenMode.ForWrite) as BlockTable;
                BlockTableRecord space = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                LayerTable lt = trans.GetObject(database.LayerTableId, OpenMode.ForWrite) as LayerTable;
                foreach (var id in lt)
                {
                    LayerTableRecord currentLayerTableRecord = trans.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                    // Records that cannot be cast or that have an empty name are skipped. Every
                    // other layer is unlocked and also unhidden.
                    if (currentLayerTableRecord != null && !String.IsNullOrEmpty(currentLayerTableRecord.Name))
                    {
                        currentLayerTableRecord.IsLocked = false;
                        currentLayerTableRecord.IsHidden = false;
                    }
                }
                 
                trans.Commit();
            }
        }

        static public void LockAllLayers()
        {
            Database database = HostApplicationServices.WorkingDatabase;
            // The document stays locked until the explicit Dispose after the transaction has
            // ended.
            DocumentLock docLock = AcadApp.DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                ObjectIdCollection layerIds = new ObjectIdCollection();

                BlockTable bt = trans.GetObject(database.BlockTableId, OpenMode.ForWrite) as BlockTable;
                BlockTableRecord space = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                LayerTable lt = trans.GetObject(database.LayerTableId, OpenMode.ForWrite) as LayerTable;
                foreach (var id in lt)
                {
                    LayerTableRecord currentLayerTableRecord = trans.GetObject(id, OpenMode.ForWrite) as LayerTableRecord;
                    // Every named layer is locked except the one whose name equals the string that
                    // StringResources returns for key 26236; that layer is left in its current
                    // lock state.
                    if (currentLayerTableRecord != null && !String.IsNullOrEmpty(currentLayerTableRecord.Name) && currentLayerTableRecord.Name!= StringResources.StringResources.GetString(26236))
                    {
                        currentLayerTableRecord.IsLocked = true;
                    }
                }
                trans.Commit();
            }
            docLock.Dispose();
        }

        /// <summary>
        /// 图层是否为空
        /// </summary>
        /// <param name="layerName"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        static public bool IsLayerUnused(string layerName, Database database = null)
        {
            if (database == null)
                database = HostApplicationServices.WorkingDatabase;

            // For the layer name that StringResources returns for key 26242, emptiness is instead
            // judged by selecting entities on the layer named by key 26248. That check uses the
            // active document's editor, not the given database.
            if (layerName == StringResources.StringResources.GetString(26242))
            {
                return SelectEntitiesOnLayer(StringResources.StringResources.GetString(26248)).Length == 0;
            }

            using (Transaction trans = database.TransactionManager.StartTransaction())
            {
                LayerTable lt = trans.GetObject(database.LayerTableId, OpenMode.ForRead) as LayerTable;
                if (lt.Has(layerName))
                {
                    LayerTableRecord nameLayerTableRecord = trans.GetObject(lt[layerName], OpenMode.ForRead) as LayerTableRecord;
                    ObjectIdCollection layerCollection = new ObjectIdCollection();
                    layerCollection.Add(nameLayerTableRecord.ObjectId);
                    // Purge removes from the collection every id that is still referenced. So if
                    // the layer's id remains afterwards, nothing references the layer and it
                    // counts as unused.
                    database.Purge(layerCollection);
                    if (layerCollection.Count > 0)
                    {
                        return true;
                    }
                }
            }
            // Also reached when the layer does not exist, so an unknown name is reported as in use
            // (false).
            return false;
        }
    }
}
