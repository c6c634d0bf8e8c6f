/*
 * Keeps single string values as Xrecords inside named sub-dictionaries of the working database's
 * named objects dictionary. Each method locks the active document, opens a transaction, and looks
 * up the sub-dictionary by name and then the record inside it. Commas in record names become '|'
 * before lookup or storage, so "a,b" and "a|b" address the same record. WriteValue only creates
 * entries that EntryExists reports as absent, and UpdateValue only changes entries it reports as
 * present.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using static Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace DictionaryStorage
{
    class XrecordStore
    {
        /// <summary>
        /// Returns true only when both the sub-dictionary and the record are found; any exception
        /// thrown during the lookup yields false.
        /// </summary>
        public static bool EntryExists(string DictionaryName, string RecordName)
        {
            DBDictionary dbDictObj;
            // For example, "x,y" becomes "x|y", which is the key WriteValue stores.
            RecordName = RecordName.Replace(@",", "|");
            try
            {
                using (DocumentLock docLock = DocumentManager.MdiActiveDocument.LockDocument())
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    DBDictionary NOD = (DBDictionary)tr.GetObject(HostApplicationServices.WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);
                    dbDictObj = (DBDictionary)tr.GetObject(NOD.GetAt(DictionaryName), OpenMode.ForRead);

                    try
                    {
                        // GetAt throws when the key is absent, so this call serves purely as an
                        // existence test and its result is discarded.
                        dbDictObj.GetAt(RecordName);
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            catch
            {
                return false;
            }


            return true;
        }

        /// <summary>
        /// Returns the first data item of the record as a string, or null when the dictionary,
        /// record or data cannot be read.
        /// </summary>
        public static string ReadValue(string DictionaryName, string RecordName)
        {
            RecordName = RecordName.Replace(@",", "|");
            try
            {
                string value = null;
                using (DocumentLock docLock = DocumentManager.MdiActiveDocument.LockDocument())
                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    DBDictionary NOD = (DBDictionary)tr.GetObject(HostApplicationServices.WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForRead);
                    DBDictionary dbDictObj = (DBDictionary)tr.GetObject(NOD.GetAt(DictionaryName), OpenMode.ForRead);
                    // Only element 0 is read; an empty data array throws here and ends in the null
                    // return.
                    TypedValue record = ((Xrecord)tr.GetObject(dbDictObj.GetAt(RecordName), OpenMode.ForRead, false)).Data.AsArray()[0];
                    value = record.Value.ToString();
                }
                return value;
            }
            catch 
            {
                return null;
            }
        }

        /// <summary>
        /// Never overwrites: if the entry already exists the call returns with nothing changed, so
        /// changes go through UpdateValue.
        /// </summary>
        public static void WriteValue(string DictionaryName, string RecordName, string Value)
        {
            if (EntryExists(DictionaryName, RecordName)) { return; }
            // The lock is held across the whole transaction and released only after the commit.
            DocumentLock docLock = DocumentManager.MdiActiveDocument.LockDocument();
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Opened for write because a missing sub-dictionary is added to it below.
                DBDictionary NOD = (DBDictionary)tr.GetObject(HostApplicationServices.WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary dbDictObj;
                try
                {
                    dbDictObj = (DBDictionary)tr.GetObject(NOD.GetAt(DictionaryName), OpenMode.ForWrite);
                }
                catch
                {
                    // A missing sub-dictionary is created, stored under its name and registered
                    // with the transaction so it is kept on commit.
                    dbDictObj = new DBDictionary();
                    NOD.SetAt(DictionaryName, dbDictObj);
                    tr.AddNewlyCreatedDBObject(dbDictObj, true);
                }
                Xrecord xRecord;
                try
                {
                    xRecord = (Xrecord)tr.GetObject(dbDictObj.GetAt(RecordName), OpenMode.ForWrite);
                }
                catch (Exception)
                {
                    xRecord = new Xrecord();
                    // The value is stored as a text item with DXF group code 1, the same form
                    // UpdateValue writes and ReadValue reads back.
                    xRecord.Data = new ResultBuffer(new TypedValue(1, Value));
                    if (RecordName.Contains(','))
                    {
                        RecordName = RecordName.Replace(@",", "|");
                    }
                    // The stored key uses '|' in place of commas so that EntryExists and
                    // ReadValue, which apply the same replacement, find it.
                    dbDictObj.SetAt(RecordName, xRecord);
                    tr.AddNewlyCreatedDBObject(xRecord, true);
                }
                // Without the commit, disposing the transaction aborts it and the new objects are
                // discarded.
                tr.Commit();
            }
            docLock.Dispose();
        }

        /// <summary>
        /// Replaces the data of an existing record with Value; a missing entry is left alone and no
        /// error is raised.
        /// </summary>
        public static void UpdateValue(string DictionaryName, string RecordName, string Value)
        {
            if (!EntryExists(DictionaryName, RecordName)) { return; }
            RecordName = RecordName.Replace(@",", "|");

            using (DocumentLock docLock = DocumentManager.MdiActiveDocument.LockDocument())
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary NOD = (DBDictionary)tr.GetObject(HostApplicationServices.WorkingDatabase.NamedObjectsDictionaryId, OpenMode.ForWrite);
                DBDictionary dbDictObj;
                try
                {
                    dbDictObj = (DBDictionary)tr.GetObject(NOD.GetAt(DictionaryName), OpenMode.ForWrite);
                }
                catch
                {
                    // Returning here disposes the transaction uncommitted, so nothing in the
                    // drawing changes.
                    return;
                }
                try
                {
                    Xrecord xRecord = (Xrecord)tr.GetObject(dbDictObj.GetAt(RecordName), OpenMode.ForWrite);
                    // The whole data buffer is replaced, so any items after the first are dropped.
                    xRecord.Data = new ResultBuffer(new TypedValue(1, Value));
                }
                catch
                {
                    return;
                }
                
                tr.Commit();
            }
        }
    }
}
