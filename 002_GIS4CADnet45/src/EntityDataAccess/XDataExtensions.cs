/*
 * Reads, writes, removes and queries AutoCAD extended data (XData), in which each registered
 * application name holds one value on an entity. The methods come in pairs: a plain form locks the
 * active document or opens its own transaction, then calls the form that takes a Transaction,
 * which does the work. Writers build a two-entry buffer: the 1001 application name, then one typed
 * value. Readers take the first non-name entry as the value and can turn strings into bool or
 * DateTime. Selection helpers filter drawing entities by application name and value, and a
 * converter turns entities into a DataTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using GIS4CAD;
using Host;

namespace EntityDataAccess
{
    /// <summary>
    /// Each method returns early when the ObjectId is erased. A missing application section is
    /// reported as false, an empty buffer or null, depending on the method.
    /// </summary>
    static class XDataExtensions
    {
        // 图元添加xdata
        public static void SetXDataCode(this ObjectId objId, string strRegApp, DxfCode typeCode)
        {
            // Writes only when the entity has no section for this application yet, so a value
            // already stored is never overwritten by this marker.
            if (objId.IsErased) return;
            if (!objId.HasXDataApp(strRegApp))
            {
                // This entry has the requested code but no value. The application section records
                // the field's type rather than any data.
                TypedValue item = new TypedValue((int)typeCode);
                TypedValue typedValue = new TypedValue(1001, strRegApp);
                ResultBuffer xdata = new ResultBuffer(new TypedValue[2]
                {
                    typedValue,
                    item
                });
                // SetXData locks the document and opens its own transaction, so this method must
                // not be called while the caller holds an open transaction on the object.
                objId.SetXData(strRegApp, xdata);
                // Records the (code, application name) pair as a known field once. Contains finds
                // an existing pair, so a second entity with the same field adds nothing.
                if (PluginSettings.XDataFields != null)
                {
                    TypedValue item2 = new TypedValue((int)typeCode, strRegApp);
                    if (!PluginSettings.XDataFields.Contains(item2))
                    {
                        PluginSettings.XDataFields.Add(item2);
                    }
                }
            }
        }

        // 图元添加xdata
        public static void SetXDataCodeInTransaction(
          this ObjectId objId,
          string strRegApp,
          DxfCode typeCode,
          Transaction tr)
        {
            // Same as SetXDataCode, but it uses the caller's transaction for both the existence
            // check and the write. The caller must commit that transaction for the change to
            // persist.
            if (objId.IsErased) return;
            if (!objId.HasXDataAppInTransaction(strRegApp, tr))
            {
                TypedValue item = new TypedValue((int)typeCode);
                TypedValue typedValue = new TypedValue(1001, strRegApp);
                ResultBuffer xdata = new ResultBuffer(new TypedValue[2]
                {
                    typedValue,
                    item
                });
                objId.SetXDataInTransaction(strRegApp, xdata, tr);
                if (PluginSettings.XDataFields != null)
                {
                    TypedValue item2 = new TypedValue((int)typeCode, strRegApp);
                    if (!PluginSettings.XDataFields.Contains(item2))
                        PluginSettings.XDataFields.Add(item2);
                }
            }
        }

        /// <summary>
        /// Stores a single value, converted by BuildXDataBuffer, in its own locked transaction.
        /// Null values and empty application names are ignored without error.
        /// </summary>
        public static void SetXDataValue(
          this ObjectId objId,
          string strRegApp,
          object value)
        {
            if (objId.IsErased || string.IsNullOrEmpty(strRegApp) || value == null)
                return;
            ResultBuffer xdata = BuildXDataBuffer(strRegApp, value);
            objId.SetXData(strRegApp, xdata);
        }

        // 图元添加xdata
        public static void SetXData(this ObjectId objId, string strRegApp, ResultBuffer xRb)
        {
            // The document lock is taken before the transaction starts and released after it is
            // disposed. This ordering lets a command that does not hold the lock modify the active
            // drawing.
            if (objId.IsErased) return;
            DocumentLock documentLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                objId.SetXDataInTransaction(strRegApp, xRb, transaction);
                transaction.Commit();
            }
            documentLock.Dispose();
        }

        public static void SetXDataValueInTransaction(
          this ObjectId objId,
          string strRegApp,
          object value,
          Transaction tr)
        {
            if (objId.IsErased || string.IsNullOrEmpty(strRegApp) || value == null)
                return;
            ResultBuffer xRb = BuildXDataBuffer(strRegApp, value);
            objId.SetXDataInTransaction(strRegApp, xRb, tr);
        }

        /// <summary>
        /// Works on HostApplicationServices.WorkingDatabase, whatever ObjectId it is given, so the
        /// id should belong to that database.
        /// </summary>
        public static void SetXDataInTransaction(
          this ObjectId objId,
          string strRegApp,
          ResultBuffer xRb,
          Transaction tr)
        {
            if (objId.IsErased) return;
            // XData may only name applications that exist in the RegAppTable, so a missing name is
            // added before the object is written.
            RegAppTable regAppTable = tr.GetObject(HostApplicationServices.WorkingDatabase.RegAppTableId, OpenMode.ForWrite) as RegAppTable;
            if (!regAppTable.Has(strRegApp))
            {
                RegAppTableRecord appTableRecord = new RegAppTableRecord()
                {
                    Name = strRegApp
                };
                regAppTable.Add(appTableRecord);
                // Registers the new record with the transaction. The record is then committed or
                // rolled back together with the XData change.
                tr.AddNewlyCreatedDBObject(appTableRecord, true);
            }
            DBObject dbObject = tr.GetObject(objId, OpenMode.ForRead);
            if (dbObject != null)
            {
                // The object is opened ForRead and upgraded only for the assignment. Assigning
                // XData replaces only the application sections named in the buffer; sections of
                // other applications stay on the object.
                dbObject.UpgradeOpen();
                dbObject.XData = xRb;
                dbObject.DowngradeOpen();
            }
        }

        /// <summary>
        /// Writes to an object the caller has already obtained, instead of opening it by id.
        /// Registering the application still goes through the given transaction.
        /// </summary>
        internal static void SetXDataOnEntity(
          this DBObject dbo,
          string strRegApp,
          object value,
          Transaction tr)
        {
            if (dbo.Id.IsErased) return;

            if (string.IsNullOrEmpty(strRegApp) || value == null) return;
            ResultBuffer xRb = BuildXDataBuffer(strRegApp, value);
            if (!(tr.GetObject(HostApplicationServices.WorkingDatabase.RegAppTableId, OpenMode.ForWrite) as RegAppTable).Has(strRegApp))
            {
                RegAppTableRecord appTableRecord = new RegAppTableRecord()
                {
                    Name = strRegApp
                };
                (tr.GetObject(HostApplicationServices.WorkingDatabase.RegAppTableId, OpenMode.ForWrite) as RegAppTable).Add(appTableRecord);
                tr.AddNewlyCreatedDBObject(appTableRecord, true);
            }
            // The null check comes after dbo.Id has already been read above, so it only guards the
            // assignment.
            if (dbo == null)
                return;
            dbo.XData = xRb;
        }

        // 图元添加xdata
        public static ResultBuffer BuildXDataBuffer(string strRegApp, object value)
        {
            // Maps the CLR type of the value to an XData group code. Examples: 5 or 5L gives
            // (1071, 5); (short)5 gives (1070, 5); 2.5f or 2.5m gives (1040, 2.5); a byte array
            // gives a 1004 chunk; anything else is stored as its ToString() under 1000.
            TypedValue item;
            // Convert.ToInt32 throws OverflowException when a long, uint or ulong value is outside
            // the Int32 range.
            if (value is int || value is uint || value is long || value is ulong)
                item = new TypedValue(1071, Convert.ToInt32(value));
            else if (value is short || value is ushort || value is byte || value is sbyte)
                item = new TypedValue(1070, Convert.ToInt16(value));
            else if (value is double || value is float || value is Decimal)
                item = new TypedValue(1040, Convert.ToDouble(value));
            else if (value is byte[] || value is sbyte[])
                item = new TypedValue(1004, value);
            else
                item = new TypedValue(1000, value.ToString());
            // The application name must come first. It is the header that assigns the following
            // value to that application's section.
            TypedValue typedValue1 = new TypedValue(1001, strRegApp);
            return new ResultBuffer(new TypedValue[2]
            {
        typedValue1,
        item
            });
        }

        // 图元xdata
        public static ResultBuffer GetXData(this ObjectId objId, string strRegApp)
        {
            // An erased id returns an empty buffer, not null. For a live object with no section
            // for the application, the result is whatever GetXDataForApplication returns.
            ResultBuffer result = new ResultBuffer();
            if (objId.IsErased) return result;
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                result = objId.GetXDataInTransaction(strRegApp, transaction);
                transaction.Commit();
            }
            return result;
        }

        // 图元xdata
        public static ResultBuffer GetXDataInTransaction(this ObjectId objId, string strRegApp, Transaction tr)
        {
            // Reads inside the caller's transaction, so this can be used while that transaction
            // has other objects open.
            ResultBuffer result = new ResultBuffer();
            if (objId.IsErased) return result;
            DBObject dbObject = tr.GetObject(objId, OpenMode.ForRead);
            if (dbObject != null)
                result = dbObject.GetXDataForApplication(strRegApp);
            return result;
        }

        // 图元xdata
        public static ResultBuffer GetXDataForDocument(this ObjectId objId, string strRegApp, Document curDoc)
        {
            // Uses the given document's database instead of the working database. It returns an
            // empty buffer for an erased id and null when that database already has an active
            // transaction, so callers must handle both.
            Database workingDatabase = curDoc.Database;
            ResultBuffer result = new ResultBuffer();
            if (objId.IsErased) return result;
            if (workingDatabase.TransactionManager.NumberOfActiveTransactions >= 1)
                return null;
            using (Transaction transaction = workingDatabase.TransactionManager.StartTransaction())
            {
                DBObject dbObject = transaction.GetObject(objId, OpenMode.ForRead);
                if (dbObject != null)
                    result = dbObject.GetXDataForApplication(strRegApp);
                transaction.Commit();
            }
            return result;
        }

        /// <summary>
        /// Collects every 1001 application name in the object's XData in stored order. Returns null
        /// when the object is erased or has no XData at all.
        /// </summary>
        public static List<string> GetXDataAppNames(this DBObject dbo)
        {
            if (dbo.Id.IsErased) return null;

            List<string> stringList = new List<string>();
            if (dbo.XData != null)
            {
                foreach (TypedValue typedValue in dbo.XData.AsArray())
                {
                    if (typedValue.TypeCode == 1001)
                        stringList.Add(typedValue.Value.ToString());
                }
                return stringList;
            }
            return null;
        }

        /// <summary>
        /// Produces one TypedValue per application, pairing the code of the first value in that
        /// section with the application name. For example, a section (1001 "Area", 1040 12.5)
        /// yields (1040, "Area"). These are the same (code, name) pairs that SetXDataCode records
        /// as fields.
        /// </summary>
        public static List<TypedValue> GetXDataEntries(this DBObject dbo)
        {
            if (dbo.Id.IsErased) return null;
            if (dbo.XData != null)
            {
                List<TypedValue> typedValueList = new List<TypedValue>();
                foreach (TypedValue typedValue in dbo.XData.AsArray())
                {
                    if (typedValue.TypeCode == 1001)
                    {
                        string value = typedValue.Value.ToString();
                        ResultBuffer xdataForApplication = dbo.GetXDataForApplication(value);
                        if (xdataForApplication != null)
                        {
                            // FirstOrDefault on the struct returns a default TypedValue when the
                            // section holds only its name.
                            short typeCode = xdataForApplication.AsArray().FirstOrDefault(tv => tv.TypeCode != 1001).TypeCode;
                            typedValueList.Add(new TypedValue(typeCode, value));
                        }
                    }
                }
                return typedValueList;
            }
            return null;
        }

        /// <summary>
        /// Opens its own transaction on PluginSettings' working database and returns the parsed
        /// first value. Returns null for erased ids.
        /// </summary>
        public static object GetXDataValue(this ObjectId objId, string strRegApp)
        {
            if (objId.IsErased) return null;

            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                DBObject dbObject = transaction.GetObject(objId, OpenMode.ForRead);
                if (dbObject != null)
                    return dbObject.GetXDataValueParsed(strRegApp);
                return null;
            }
        }

        // 图元是否含有db.XData
        public static bool HasXDataAppInTransaction(this ObjectId objId, string strRegApp, Transaction tr)
        {
            // Opens the object ForRead in the caller's transaction and delegates to
            // HasXDataAppName.
            if (objId.IsErased) return false;
            else return HasXDataAppName(tr.GetObject(objId, OpenMode.ForRead), strRegApp);
        }

        // 图元是否含有db.XData
        public static bool HasXDataApp(this ObjectId objId, string strRegApp)
        {
            if (objId.IsErased) return false;
            // The transaction is disposed without Commit. Only a read happens inside it, so
            // nothing is lost.
            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
                return HasXDataAppName(transaction.GetObject(objId, OpenMode.ForRead), strRegApp);
        }

        // 图元是否包含xdata
        public static bool HasXDataAppName(
          this DBObject dbo,
          string strRegApp)
        {
            // True when GetXDataForApplication finds a section for the application, even one
            // holding only the name.
            if (dbo.Id.IsErased) return false;
            else return dbo.GetXDataForApplication(strRegApp) != null;
        }

        // 图元属性
        public static object GetXDataValueParsed(this DBObject dbo, string strRegApp)
        {
            // Only strings are reinterpreted; numbers, byte arrays and other values are returned
            // unchanged. Parsing works on the trimmed text and depends on two user settings.
            object obj = GetFirstXDataValue(dbo.GetXDataForApplication(strRegApp));
            if (obj != null && obj is string)
            {
                string str = obj.ToString().Trim();
                if (GIS4CAD.Settings.Default.IsAutoParseBool)
                {
                    bool result;
                    // With bool parsing enabled, " True " becomes the bool true, while "yes" stays
                    // a string.
                    if (bool.TryParse(str, out result)) return result;
                }
                if (GIS4CAD.Settings.Default.IsAutoParseDateTime)
                {
                    // Before trying a date, text that reads as a decimal or long, or that ends in
                    // ".km", ".m", ".cm" or ".mm", is returned unchanged as the original untrimmed
                    // string. This keeps "2024" or "3.5" from being read as dates.
                    if (decimal.TryParse(str, out decimal num1) ||
                        long.TryParse(str, out long num2) ||
                        str.EndsWith(".km") ||
                        str.EndsWith(".m") ||
                        str.EndsWith(".cm") ||
                        str.EndsWith(".mm"))
                        return obj;
                    // DateTime.TryParse runs on the untrimmed string and uses the current
                    // culture's date formats.
                    if (DateTime.TryParse(obj.ToString(), out DateTime result)) return result;
                }
            }
            return obj;
        }

        // 图元属性
        public static object GetFirstXDataValue(ResultBuffer rb)
        {
            // Takes the value of the first entry that is not an application name. When there is
            // none, the default TypedValue has a null Value, so the method returns null.
            if (rb != null)
            {
                object obj = rb.AsArray().FirstOrDefault(m => m.TypeCode != 1001).Value;
                if (obj != null)
                    return obj;
                return null;
            }
            return null;
        }

        // 移除数据
        public static void StripXDataForEntities(List<DBObject> entities)
        {
            // Takes a lock on the active document and works in one transaction for the whole list.
            // Entities are reopened by id, so the DBObjects passed in may already be closed.
            DocumentLock documentLock = PluginSettings.GetActiveDocument().LockDocument();
            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                foreach (DBObject dbObject1 in entities)
                {
                    try
                    {
                        DBObject dbObject2 = transaction.GetObject(dbObject1.Id, OpenMode.ForRead);
                        if (dbObject2 != null && dbObject2.XData != null)
                        {
                            // The name entries are collected by AsArray before the loop, so the
                            // writes inside it do not disturb the enumeration.
                            foreach (TypedValue typedValue in dbObject2.XData.AsArray().Where(tv => tv.TypeCode == 1001))
                            {
                                // Writing a buffer that holds only an application name deletes
                                // that application's section. Looping over every name therefore
                                // empties all of the object's XData.
                                dbObject2.UpgradeOpen();
                                dbObject2.XData = new ResultBuffer(new TypedValue[1]
                                {
                                    new TypedValue(1001, typedValue.Value)
                                });
                                dbObject2.DowngradeOpen();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                // Failures on single entities are swallowed by the empty catch, so one bad entity
                // does not stop the rest from being committed.
                transaction.Commit();
            }
            documentLock.Dispose();
        }

        // 移除数据
        public static void RemoveXDataAppInTransaction(
          this ObjectId objId,
          string strRegApp,
          Transaction tr)
        {
            // Does nothing for an erased id, an empty application name, an object without XData,
            // or an object that lacks this application's section.
            if (objId.IsErased) return;
            if (string.IsNullOrEmpty(strRegApp)) return;
            DBObject dbObject = tr.GetObject(objId, OpenMode.ForRead);
            if (dbObject.XData == null)
                return;
            if (dbObject.GetXDataForApplication(strRegApp) != null)
            {
                dbObject.UpgradeOpen();
                // A buffer with just the application name removes that section and keeps the other
                // applications' data.
                dbObject.XData = new ResultBuffer(new TypedValue[1]
                {
                    new TypedValue(1001, strRegApp)
                });
                dbObject.DowngradeOpen();
            }
        }

        // 移除图元XData,给定RegApp
        public static void RemoveXDataApp(this ObjectId objId, string strRegApp)
        {
            // Locks the active document and opens a transaction on the working database, so the id
            // should come from the active drawing.
            if (objId.IsErased) return;
            DocumentLock documentLock = Application.DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                objId.RemoveXDataAppInTransaction(strRegApp, transaction);
                transaction.Commit();
            }
            documentLock.Dispose();
        }

        // 移除图元XData,给定RegApp
        public static void RemoveXDataAppFromEntity(this DBObject dbo, string strRegApp)
        {
            // Goes through the object's id, which opens its own transaction. The passed object
            // itself is not changed in memory.
            if (dbo.Id.IsErased) return;
            ObjectId objectId = dbo.Id;
            objectId.RemoveXDataApp(strRegApp);
        }

        /// <summary>
        /// Interactive command. It asks for one entity and then a field (application) name, and
        /// prints the parsed value. Cancelling the entity prompt ends silently, while cancelling
        /// the field prompt prints a message.
        /// </summary>
        internal static void ShowEntityXDataValue()
        {
            PromptEntityResult entity = PluginSettings.GetActiveEditor().GetEntity("\n选择查询实体");
            if (entity.Status == PromptStatus.OK)
            {
                PromptResult fieldResult = PluginSettings.GetActiveEditor().GetString("\n输入查询的字段");
                if (fieldResult.Status == PromptStatus.OK)
                {
                    string stringResult = fieldResult.StringResult;
                    using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
                    {
                        // If the application is absent, the value is null and the message shows an
                        // empty value after "=".
                        object obj = (transaction.GetObject(entity.ObjectId, OpenMode.ForRead) as Entity).GetXDataValueParsed(stringResult);
                        PluginSettings.GetActiveEditor().WriteMessage("\n" + stringResult + "的值 = " + (obj != null ? obj.ToString() : null));
                    }
                }
                else
                    PluginSettings.GetActiveEditor().WriteMessage("\n取消选择查询属性");
            }
        }

        /// <summary>
        /// These static fields carry the key and value from SelectEntitiesWithXData to the
        /// SelectionAdded handler, which cannot receive parameters. Concurrent calls would share
        /// them.
        /// </summary>
        private static string filterAppName;
        private static string filterValue;
        /// <summary>
        /// The selection filter matches entities that have the application section, plus optional
        /// layer (code 8) and entity type (code 0) constraints. The value test is done by the event
        /// handler, so only entities whose section contains a matching 1000 string are returned.
        /// </summary>
        public static ObjectId[] SelectEntitiesWithXData(string key, string value, string layer = null, string type = null)
        {
            filterAppName = key;
            filterValue = value;
            Editor editor = PluginSettings.GetActiveEditor();
            Database database = PluginSettings.GetActiveDocument().Database;
            List<TypedValue> typedValueList = new List<TypedValue>();
            typedValueList.Add(new TypedValue(1001, key));
            if (!string.IsNullOrWhiteSpace(layer))
                typedValueList.Add(new TypedValue(8, layer));
            if (!string.IsNullOrWhiteSpace(type))
                typedValueList.Add(new TypedValue(0, type));
            Transaction transaction = database.TransactionManager.StartTransaction();
            ObjectId[] objectIdArray;
            try
            {
                objectIdArray = null;
                // The handler is attached only for the duration of SelectAll, so other selections
                // in the editor are not filtered.
                editor.SelectionAdded += FilterSelectionByXDataValue;
                PromptSelectionResult selectionResult = editor.SelectAll(new SelectionFilter(typedValueList.ToArray()));
                editor.SelectionAdded -= FilterSelectionByXDataValue;
                // Returns null when the selection is not OK, which includes the case where nothing
                // matched.
                if (selectionResult.Status == PromptStatus.OK)
                    objectIdArray = selectionResult.Value.GetObjectIds();
                transaction.Commit();
                return objectIdArray;
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Runs during SelectAll. For each added object it scans the application's section for a
        /// 1000 entry equal to filterValue and removes the object from the pending selection when
        /// none is found.
        /// </summary>
        private static void FilterSelectionByXDataValue(object sender, SelectionAddedEventArgs e)
        {
            ObjectId[] addedObjects = e.AddedObjects.GetObjectIds();
            for (int i = 0; i < addedObjects.Length; i++)
            {
                // Opens through ObjectId.GetObject, which needs the transaction started by
                // SelectEntitiesWithXData to be the top transaction.
                ResultBuffer xdataForApplication = addedObjects[i].GetObject(OpenMode.ForRead).GetXDataForApplication(filterAppName);
                bool flag = false;
                foreach (TypedValue typedValue in xdataForApplication)
                {
                    if (typedValue.TypeCode == 1000 && (string)typedValue.Value == filterValue)
                    {
                        flag = true;
                        break;
                    }
                }
                if (!flag)
                    e.Remove(i);
            }
        }

        /// <summary>
        /// Selects every entity that has a section for the given application, whatever it holds.
        /// Returns null when the selection fails or finds nothing.
        /// </summary>
        public static ObjectId[] SelectEntitiesByAppName(string name)
        {
            PromptSelectionResult selectionResult = PluginSettings.GetActiveEditor().SelectAll(new SelectionFilter(new TypedValue[1]
            {
                new TypedValue(1001, name)
            }));
            if (selectionResult.Status == PromptStatus.OK)
                return selectionResult.Value.GetObjectIds();
            return null;
        }

        /// <summary>
        /// Builds a table in two passes over the entities: the first defines one column per
        /// application name, and the second fills one row per entity. The progress limit is twice
        /// the count because each entity advances the meter once per pass. An application equal to
        /// name is left out.
        /// </summary>
        internal static System.Data.DataTable EntitiesToDataTable(List<Entity> ents, object name)
        {
            PluginSettings.ProgressMeter = new ProgressMeter();
            PluginSettings.ProgressMeter.Start("加载属性数据");
            PluginSettings.ProgressMeter.SetLimit(ents.Count * 2);
            System.Data.DataTable dataTable = new System.Data.DataTable();
            foreach (Entity entity in ents)
            {
                PluginSettings.ProgressMeter.MeterProgress();
                List<string> stringList = GetXDataAppNames(entity);
                if (stringList != null)
                {
                    foreach (string str in stringList)
                    {
                        if (name == null || !(str == name.ToString()))
                        {
                            if (!dataTable.Columns.Contains(str))
                            {
                                // The column type comes from the first entity that has the field.
                                // It is the parsed value's type when a value exists, otherwise the
                                // type implied by the DXF code. A field parsed as bool on that
                                // entity makes the whole column bool.
                                object obj = GetXDataValueParsed(entity, str);
                                dataTable.Columns.Add(str, obj != null ? obj.GetType() : GetDxfCodeType((DxfCode)entity.GetXDataForApplication(str).AsArray().FirstOrDefault(tv => tv.TypeCode != 1001).TypeCode));
                            }
                        }
                    }
                }
            }
            // The handle column is added last, with a timestamp suffix so it does not clash with
            // an application name. The row fill writes the handle by the last column index and
            // relies on this order.
            dataTable.Columns.Add("acad_handle_" + DateTime.Now.ToString("yyyyMMddHHmmss"), Type.GetType("System.Int64")).ReadOnly = true;
            foreach (Entity entity in ents)
            {
                PluginSettings.ProgressMeter.MeterProgress();
                System.Data.DataRow row = dataTable.NewRow();
                List<string> stringList = GetXDataAppNames(entity);
                if (stringList != null)
                {
                    foreach (string str in stringList)
                    {
                        if (name == null || !(str == name.ToString()))
                        {
                            try
                            {
                                object id = GetXDataValueParsed(entity, str);
                                // Null or empty values leave the cell as DBNull. A value whose
                                // type does not match the column raises an exception that is
                                // caught, so that cell stays empty.
                                if (id != null && !string.IsNullOrEmpty(id.ToString()))
                                {
                                    row[str] = id;
                                }
                            }
                            catch (System.Exception)
                            {
                            }
                        }
                    }
                }
                row[dataTable.Columns.Count - 1] = entity.Handle.Value;
                dataTable.Rows.Add(row);
            }
            PluginSettings.ProgressMeter.Stop();
            return dataTable;
        }

        /// <summary>
        /// Maps XData codes to column types: 1000 to string, 1004 to byte[], 1040 to double, and
        /// both 1070 and 1071 to int. Any other code becomes string.
        /// </summary>
        internal static Type GetDxfCodeType(DxfCode dxf)
        {
            switch (dxf)
            {
                case DxfCode.ExtendedDataAsciiString:
                    return typeof(string);
                case DxfCode.ExtendedDataBinaryChunk:
                    return typeof(byte[]);
                case DxfCode.ExtendedDataReal:
                    return typeof(double);
                case DxfCode.ExtendedDataInteger16:
                case DxfCode.ExtendedDataInteger32:
                    return typeof(int);
                default:
                    return typeof(string);
            }
        }
    }
}
