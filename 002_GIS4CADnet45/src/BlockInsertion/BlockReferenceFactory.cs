/*
 * Builds block references, first creating the block definition when the block table has no usable
 * record of that name. InsertBlockReference looks the name up through FindSymbolId. Only when the
 * lookup misses does it add a new record at origin (0,0,0) holding the given entity. All of this
 * happens in one transaction, which is committed before the reference is built.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace BlockInsertion
{
    internal class BlockReferenceFactory
    {
        public static BlockReference InsertBlockReference(string blockName, Entity entity, Point3d position, Database database)
        {
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                BlockTable table = (BlockTable)transaction.GetObject(database.BlockTableId, OpenMode.ForRead);
                // When the name already exists, the existing definition is reused and the entity
                // is not added to it.
                ObjectId objectId = FindSymbolId<BlockTable>(transaction, table, blockName);
                if (objectId == ObjectId.Null)
                {
                    BlockTableRecord value = new BlockTableRecord
                    {
                        Name = blockName,
                        Origin = new Point3d(0.0, 0.0, 0.0)
                    };
                    // The table was opened for read, so it is upgraded to write for Add and
                    // downgraded once the record is in.
                    table.UpgradeOpen();
                    objectId = table.Add(value);
                    transaction.AddNewlyCreatedDBObject(value, true);
                    table.DowngradeOpen();
                    value.AppendEntity(entity);
                    transaction.AddNewlyCreatedDBObject(entity, true);
                }
                transaction.Commit();
                // The reference is only constructed here; nothing appends it to a space or a
                // transaction, so the caller must do that.
                return new BlockReference(position, objectId);
            }
        }

        public static ObjectId FindSymbolId<T>(Transaction transaction, T table, string name) where T : SymbolTable
        {
            if (table.Has(name))
            {
                // Below host major version 18, an erased indexer hit is not returned; instead the
                // table is scanned for a non-erased record whose Name matches.
                if (Autodesk.AutoCAD.ApplicationServices.Core.Application.Version.Major < 18)
                {
                    ObjectId objectId = table[name];
                    if (!objectId.IsErased)
                    {
                        return objectId;
                    }
                    foreach (ObjectId objectId2 in table)
                    {
                        if (!objectId2.IsErased)
                        {
                            SymbolTableRecord symbolTableRecord = transaction.GetObject(objectId2, OpenMode.ForRead) as SymbolTableRecord;
                            if (symbolTableRecord.Name == name)
                            {
                                return symbolTableRecord.ObjectId;
                            }
                        }
                    }
                }
                else
                {
                    return table[name];
                }
            }
            // Reached when Has is false or no live record carries the name; InsertBlockReference
            // takes this as the signal to create the block.
            return ObjectId.Null;
        }
    }
}
