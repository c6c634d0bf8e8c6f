/*
 * Static helpers for an AutoCAD plugin that wrap drawing-level tasks: counting entities on layers,
 * finding, creating and closing documents, zooming, re-saving a DWG with password encryption,
 * creating text styles, computing screen, block and single-line text extents, recentring block
 * definitions, and reading or setting window titles through Win32. Many methods reach the active
 * document, editor or database through Host.PluginSettings instead of taking them as parameters.
 * Text-style creation comes in a form that owns its transaction and a form that runs inside a
 * caller's transaction. Recentring is a chain: RecenterBlockDefinitions groups references by name,
 * CenterBlockDefinition moves a definition's entities using GetBlockExtents, and the caller then
 * shifts each reference to compensate. The only static state is the cached product code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using String = System.String;

namespace CadTools
{
    class AcadHelpers
    {
        /// <summary>
        /// Cached result of GetProductCode; it stays null until a lookup succeeds, so a failed
        /// lookup is tried again on the next call.
        /// </summary>
        static String productCode;
        [DllImport("user32.dll", EntryPoint = "SetWindowText")]
        public static extern int SetWindowText(IntPtr hWnd, String text);

        /// <summary>
        /// GetWindowText copies at most nMaxCount characters, counting the terminating null, into
        /// lpString and returns the number copied.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowText")]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, Int32 nMaxCount);
        /// <summary>
        /// 32-bit export of the native call that turns an ObjectId into an ads_name; GetAdsName
        /// picks between this and the 64-bit export at run time.
        /// </summary>
        [DllImport("acdb18.dll", EntryPoint = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AAY01JVAcDbObjectId@@@Z", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 AcdbGetAdsName32(ref AdsName acDbEnt, ObjectId id);

        /// <summary>
        /// Managed mirror of the two-element native ads_name; IntPtr fields make it 8 bytes in a
        /// 32-bit process and 16 in a 64-bit one, matching the element width each export expects.
        /// </summary>
        struct AdsName
        {
            public IntPtr Low;
            public IntPtr High;
        }

        [DllImport("acdb18.dll", EntryPoint = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AEAY01_JVAcDbObjectId@@@Z", CallingConvention = CallingConvention.Cdecl)]
        static extern Int32 AcdbGetAdsName64(ref AdsName acDbEnt, ObjectId id);

        /// <summary>
        /// Returns an unmanaged result-buffer chain describing the entity named by acDbEnt;
        /// GetDbTextExtents hands ownership of that chain to a ResultBuffer.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acdbEntGet", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AcdbEntGet(ref AdsName acDbEnt);
        /// <summary>
        /// Fills pt0 and pt1 with the corners of the text box for the entity data passed in
        /// rbArgList; each array must hold exactly three doubles.
        /// </summary>
        [DllImport("acad.exe", EntryPoint = "acedTextBox", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr AcedTextBox(IntPtr rbArgList, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] pt0, [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 3)] double[] pt1);

        /// <summary>
        /// Sums the selection sizes for each listed layer; an empty list returns 0, and a name
        /// repeated in the list is counted once per occurrence.
        /// </summary>
        public static int CountEntitiesOnLayers(List<String> layers)
        {
            int intNum = 0;
            foreach (var layerName in layers)
            {
                var entityIds = CadLayers.LayerCommands.SelectEntitiesOnLayer(layerName);

                intNum += entityIds.Length;
            }
            return intNum;
        }

        /// <summary>
        /// Reads a system variable, keeps its first four characters and maps that prefix through a
        /// fixed chain of resource comparisons to a product code, falling back to a default entry
        /// when no prefix matches.
        /// </summary>
        public static string GetProductCode()
        {
            if (String.IsNullOrEmpty(productCode))
            {
                // Any failure, such as Substring throwing on a value shorter than four characters
                // or the cast failing, is swallowed; productCode keeps its earlier value, so on a
                // first call null is returned.
                try
                {
                    string version = ((string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(StringResources.StringResources.GetString(25698))).Substring(0, 4);
                    if (version == StringResources.StringResources.GetString(25716))
                        productCode = StringResources.StringResources.GetString(25848);
                    else if (version == StringResources.StringResources.GetString(25728))
                        productCode = StringResources.StringResources.GetString(25860);
                    else if (version == StringResources.StringResources.GetString(25740))
                        productCode = StringResources.StringResources.GetString(25872);
                    else if (version == StringResources.StringResources.GetString(25752))
                        productCode = StringResources.StringResources.GetString(25884);
                    else if (version == StringResources.StringResources.GetString(25764))
                        productCode = StringResources.StringResources.GetString(25896);
                    else if (version == StringResources.StringResources.GetString(25776))
                        productCode = StringResources.StringResources.GetString(25908);
                    else if (version == StringResources.StringResources.GetString(25788))
                        productCode = StringResources.StringResources.GetString(25920);
                    else if (version == StringResources.StringResources.GetString(25800))
                        productCode = StringResources.StringResources.GetString(25932);
                    else if (version == StringResources.StringResources.GetString(25812))
                        productCode = StringResources.StringResources.GetString(25944);
                    else if (version == StringResources.StringResources.GetString(25824))
                        productCode = StringResources.StringResources.GetString(25956);
                    else if (version == StringResources.StringResources.GetString(25836))
                        productCode = StringResources.StringResources.GetString(25968);
                    else
                        productCode = StringResources.StringResources.GetString(25980);
                }
                catch { }
            }
            return productCode;
        }

        /// <summary>
        /// Ordinal, case-insensitive match on Document.Name; the first match wins and null is
        /// returned when none matches.
        /// </summary>
        public static Document FindDocumentByName(String documentName)
        {
            // Initialize the holder for the needed object.
            Document foundDocument = null;

            // Iterate through the documents and look for the document with the given name.
            foreach (Document document in Host.PluginSettings.GetDocumentManager())
            {
                if (document.Name.Equals(documentName, StringComparison.OrdinalIgnoreCase))
                {
                    foundDocument = document;
                    break;
                }
            }

            return foundDocument;
        }

        public static void CloseChosenDocument()
        {
            // Prompts the active editor with an empty message and treats the reply as a document
            // name to look up.
            var documentName = Host.PluginSettings.GetActiveEditor().GetString("").StringResult;
            var doc = FindDocumentByName(documentName);
            if (doc != null)
            {
                // CloseAndSave writes the document back to its own path; any failure while closing
                // or saving is swallowed, so the caller gets no signal.
                try
                {
                    // 关闭文档
                    doc.CloseAndSave(doc.Name);
                }
                catch { }
            }
        }

        public static void ZoomExtents()
        {
            var acadApp = Autodesk.AutoCAD.ApplicationServices.Application.AcadApplication;
            // Late-bound call on the COM application object: the method name comes from a resource
            // string and is invoked with no arguments through reflection, so no COM interop types
            // are referenced here.
            acadApp.GetType().InvokeMember(StringResources.StringResources.GetString(26010), BindingFlags.InvokeMethod, null, acadApp, null);
        }

        /// <summary>
        /// Re-saves an existing DWG in place with its data encrypted under the given password; a
        /// missing file returns without error or message.
        /// </summary>
        public static void SaveDwgWithPassword(string filePath, string password)
        {
            if (!File.Exists(filePath)) return;
            var providerName = StringResources.StringResources.GetString(26036);
            String certSubject = null;
            String certIssuer = null;
            String certSerialNumber = null;
            String comment = null;
            String timeServer = null;
            SecurityActions securityActions = SecurityActions.EncryptData;
            SecurityAlgorithm securityAlgorithm = SecurityAlgorithm.Rc4;
            // Data encryption uses RC4 with a 40-bit key.
            UInt32 keyLength = 40;
            UInt32 providerType = 1;
            // A side database built without default objects and without a document, so the file is
            // read without opening it in the editor; leaving the using block disposes it.
            using (var database = new Database(false, true))
            {
                database.ReadDwgFile(filePath, FileShare.ReadWrite, true, "");

                var securityParams = new SecurityParameters(password, providerName,
                    certSubject,
                        certIssuer, certSerialNumber, comment, timeServer,
                        securityActions, securityAlgorithm, keyLength, providerType);
                // Saves over the file it was read from, in the AC1027 format, with the security
                // parameters applied.
                database.SaveAs(database.Filename, false, DwgVersion.AC1027, securityParams);
            }
        }
        /// <summary>
        /// Owns a transaction taken from the working database's transaction manager, delegates to
        /// GetOrCreateTextStyleInTransaction and commits, so a newly added style is persisted
        /// before its id is returned.
        /// </summary>
        internal static ObjectId GetOrCreateTextStyleId(Database database, String styleName)
        {
            // 开启写入事务
            using (var transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                var textStyleTableId = GetOrCreateTextStyleInTransaction(database, transaction, styleName);
                // 提交事务
                transaction.Commit();
                return textStyleTableId;
            };
        }
        /// <summary>
        /// Runs inside the caller's transaction, which must stay open until commit; the table is
        /// opened for write, an existing style's id is returned as is and otherwise a new record is
        /// added.
        /// </summary>
        internal static ObjectId GetOrCreateTextStyleInTransaction(Database database, Transaction transaction, String styleName)
        {
            var textStyleTable = transaction.GetObject(database.TextStyleTableId, OpenMode.ForWrite) as TextStyleTable;
            if (!textStyleTable.Has(styleName))
            {
                var textStyle = CreateTextStyleRecord(styleName);
                var textStyleId = textStyleTable.Add(textStyle);
                // Registers the new record with the transaction so it is committed or rolled back
                // along with it.
                transaction.AddNewlyCreatedDBObject(textStyle, true);
                return textStyleId;
            }
            else
            {
                var existingStyleId = textStyleTable[styleName];
                return existingStyleId;
            }
        }
        /// <summary>
        /// Builds an unsaved record whose name and font face come from resource strings; the
        /// FontDescriptor arguments turn bold and italic off, with character set 0 and
        /// pitch-and-family 34.
        /// </summary>
        internal static TextStyleTableRecord CreateTextStyleRecord(String styleName)
        {
            var textStyle = new TextStyleTableRecord
            {
                Name = StringResources.StringResources.GetString(26124),
                Font = new Autodesk.AutoCAD.GraphicsInterface.FontDescriptor(StringResources.StringResources.GetString(26132), false,
                        false, 0, 34)
            };
            return textStyle;
        }

        public static void CreateAndActivateDocument()
        {
            // New document.
            String str = StringResources.StringResources.GetString(26140);

            // Adds a document from a template name read from resources and makes it the MDI-active
            // document.
            DocumentCollection acDocMgr = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;

            // Create a new document.

            Document docNew = acDocMgr.Add(str);

            // Set the new document current

            acDocMgr.MdiActiveDocument = docNew;

        }

        /// <summary>
        /// 获取绘图区域左下角与右上角对应的世界坐标范围
        /// </summary>
        /// <returns></returns>
        public static Extents2d GetScreenExtents()
        {
            // The system variable is cast straight to Point2d, so any other value type throws
            // InvalidCastException here.
            var clientSize = (Point2d)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable(StringResources.StringResources.GetString(26160));
            //获取绘图区域的大小
            System.Drawing.Point bottomLeftPoint = new System.Drawing.Point(0, 0);
            // Pixel sizes are truncated to int; window pixel Y grows downward, so (0,0) is the
            // top-left pixel and (width,height) the bottom-right one.
            System.Drawing.Point topRightPoint = new System.Drawing.Point((int)clientSize.X, (int)clientSize.Y);

            var bottomleftWorldObj = Host.PluginSettings.GetActiveEditor().PointToWorld(bottomLeftPoint, 0);
            var toprightWorldObj = Host.PluginSettings.GetActiveEditor().PointToWorld(topRightPoint, 0);
            // Because pixel Y runs opposite to world Y, the constructor mixes the two points so
            // the minimum corner is (left X, lower Y) and the maximum is (right X, upper Y); for
            // example pixels mapping to (10,50) and (90,5) give extents (10,5) to (90,50).
            return new Extents2d(bottomleftWorldObj.X, toprightWorldObj.Y, toprightWorldObj.X, bottomleftWorldObj.Y);
        }

        /// <summary>
        /// Unions the extents of every entity in the reference's block definition, in definition
        /// coordinates, so the reference's position, scale and rotation are not applied; an empty
        /// definition leaves the nullable empty and Value throws InvalidOperationException.
        /// </summary>
        public static Extents3d GetBlockExtents(BlockReference blockRef, Transaction transaction)
        {
            Extents3d? extentsTmp = default;
            foreach (ObjectId objectId in (BlockTableRecord)transaction.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead))
            {
                var ent = (Entity)transaction.GetObject(objectId, OpenMode.ForRead);
                Extents3d entityExtents;

                // GeometricExtents throws for some entities; those fall back to a 2D envelope from
                // GeometryExtensions, flattened to Z = 0.
                try
                {
                    entityExtents = ent.GeometricExtents;
                }
                catch
                {

                    var outEnv = GeometryBridge.GeometryExtensions.GetEnvelope(ent);

                    entityExtents = new Extents3d(new Point3d(outEnv.MinX, outEnv.MinY, 0),
                        new Point3d(outEnv.MaxX, outEnv.MaxY, 0));

                }

                // The first entity seeds the running box; Extents3d is a struct, so later boxes
                // are merged into a copy that is then stored back.
                if (extentsTmp == null)
                {
                    extentsTmp = entityExtents;
                }
                else
                {
                    var combinedExtents = extentsTmp.Value;
                    combinedExtents.AddExtents(entityExtents);
                    extentsTmp = combinedExtents;
                }
            }

            return extentsTmp.Value;
        }


        // 将块定义的中心移到基点，并平移块参照使其位置不变
        public static void RecenterBlockDefinitions()
        {
            // 创建一个过滤条件来选择所有的 BlockReference 对象
            SelectionFilter filter = new SelectionFilter(new TypedValue[]
            {
                new TypedValue((int)DxfCode.Start, StringResources.StringResources.GetString(26184))
            });

            // 执行选择操作
            PromptSelectionResult psr = Host.PluginSettings.GetActiveEditor().SelectAll(filter);

            // 如果选择成功
            if (psr.Status == PromptStatus.OK)
            {
                // The document is locked because objects are opened for write; the catch below
                // handles every Exception, so the lock is released after the transaction whether
                // it committed or not.
                var docLock = Host.PluginSettings.GetActiveDocument().LockDocument();
                // 开启事务
                using (Transaction transaction = Host.PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
                {
                    try
                    {
                        // 遍历所有的对象
                        Dictionary<String, List<BlockReference>> blkrefDict = new Dictionary<String, List<BlockReference>>();

                        // The as-cast relies on the selection filter admitting only block
                        // references; references are grouped by Name so each shared definition is
                        // moved exactly once, since moving it per reference would shift its
                        // geometry repeatedly.
                        foreach (ObjectId objId in psr.Value.GetObjectIds())
                        {
                            BlockReference blockRef = transaction.GetObject(objId, OpenMode.ForWrite) as BlockReference;

                            if (!blkrefDict.ContainsKey(blockRef.Name))
                            {
                                blkrefDict.Add(blockRef.Name, new List<BlockReference>());
                            }

                            blkrefDict[blockRef.Name].Add(blockRef);
                        }

                        foreach (var blkrefsKv in blkrefDict)
                        {
                            var blkrefs = blkrefsKv.Value;

                            var firstBlockRef = blkrefs.FirstOrDefault();

                            // Moves the definition's entities so their box centre lands on the
                            // definition origin and returns that old centre in definition
                            // coordinates.
                            var transPoint = CenterBlockDefinition(firstBlockRef, transaction);

                            // 将对象移动到指定位置
                            firstBlockRef.Position = firstBlockRef.Position.Add(
                                new Vector3d(transPoint.X, transPoint.Y, 0).TransformBy(firstBlockRef.BlockTransform));

                            // Every reference is pushed by the old centre carried into world space
                            // by its own BlockTransform, so its geometry stays where it was on
                            // screen; for example centre (5,2) under a reference scaled by 2 with
                            // no rotation moves its position by (10,4).
                            for (int i = 1; i < blkrefs.Count; i++)
                            {
                                blkrefs[i].Position = blkrefs[i].Position.Add(
                               new Vector3d(transPoint.X, transPoint.Y, 0).TransformBy(blkrefs[i].BlockTransform));
                            }

                        }

                        // 提交事务
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        // Any failure before Commit leaves the transaction uncommitted, so
                        // disposal rolls back all definition and reference changes and only a
                        // message is written.
                        Host.PluginSettings.GetActiveEditor().WriteMessage(StringResources.StringResources.GetString(26200) + e.Message + StringResources.StringResources.GetString(26218));
                    }
                }

                docLock.Dispose();
            }
        }

        /// <summary>
        /// The centre is the midpoint of the definition's box with Z forced to 0, for example min
        /// (0,0) and max (10,4) give (5,2); each entity of the definition is then displaced from
        /// that centre to the origin.
        /// </summary>
        public static Point3d CenterBlockDefinition(BlockReference blockref, Transaction transaction)
        {
            var ext = GetBlockExtents(blockref, transaction);

            var minPoint = ext.MinPoint;
            var maxPoint = ext.MaxPoint;

            double centerX = minPoint.X + (maxPoint.X - minPoint.X) / 2;
            double centerY = minPoint.Y + (maxPoint.Y - minPoint.Y) / 2;
            Point3d centerPos = new Point3d(centerX, centerY, 0);

            // 平移块定义中的所有实体，使其中心位于原点
            foreach (ObjectId objectId in (BlockTableRecord)transaction.GetObject(blockref.BlockTableRecord, OpenMode.ForRead))
            {
                // Entities are reopened for write in the caller's transaction, so these moves are
                // undone if the caller does not commit.
                var enti = (Entity)transaction.GetObject(objectId, OpenMode.ForWrite);

                GeometryBridge.GeometryExtensions.DisplaceEntity(
                    enti,
                    centerPos,
                    new Point3d(0, 0, 0));
            }

            return centerPos;
        }

        /// <summary>
        /// Reads the active document window's caption through Win32 using that window's handle.
        /// </summary>
        public static string GetWindowTitle()
        {
            var textBuilder = new StringBuilder(1256);
            GetWindowText(Host.PluginSettings.GetActiveDocument().Window.Handle, textBuilder, 1257);

            return textBuilder.ToString();
        }

        public static void SetWindowTitle(String show)
        {
            SetWindowText(Host.PluginSettings.GetActiveDocument().Window.Handle, show);
        }

        public static string GetMainWindowTitle()
        {
            var textBuilder = new StringBuilder(1256);
            GetWindowText(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, textBuilder, 1257);
            // Strips the active document's title, wrapped in two resource-string delimiters, from
            // the main window caption, leaving the application part of the caption.
            textBuilder.Replace(StringResources.StringResources.GetString(26224) + GetWindowTitle() + StringResources.StringResources.GetString(26230), "");
            return textBuilder.ToString();
        }

        public static void SetMainWindowTitle(String show)
        {
            SetWindowText(Autodesk.AutoCAD.ApplicationServices.Core.Application.MainWindow.Handle, show);
        }

        private static int GetAdsName(ref AdsName acDbEnt, ObjectId id)
        {
            // Pointer size picks the export: IntPtr is 8 bytes in a 64-bit process, which calls
            // AcdbGetAdsName64, and 4 bytes otherwise.
            return Marshal.SizeOf(IntPtr.Zero) > 4 ? AcdbGetAdsName64(ref acDbEnt, id) : AcdbGetAdsName32(ref acDbEnt, id);
        }

        /// <summary>
        /// Finds the box of single-line text by fetching its entity data through native calls and
        /// asking for its text box, which comes back relative to the insertion point and unrotated.
        /// </summary>
        internal static Extents3d GetDbTextExtents(DBText dBText)
        {
            AdsName acDbEnt = new AdsName();
            GetAdsName(ref acDbEnt, dBText.ObjectId);
            ResultBuffer resBuff = new ResultBuffer();

            // The chain is attached to resBuff with autoDelete true, so the managed buffer becomes
            // responsible for freeing the native memory.
            Autodesk.AutoCAD.Runtime.Interop.AttachUnmanagedObject(resBuff, AcdbEntGet(ref acDbEnt), true);
            double[] pInsPoint = new double[3];
            double[] pAlgnPoint = new double[3];
            AcedTextBox(resBuff.UnmanagedObject, pInsPoint, pAlgnPoint);
            Point3d start = new Point3d(pInsPoint);
            Point3d end = new Point3d(pAlgnPoint);
            // Rotates both corners about start by the text rotation around its normal, then shifts
            // them by the text position into drawing coordinates.
            Matrix3d transMat = Matrix3d.Rotation(dBText.Rotation, dBText.Normal, start);
            start = start.TransformBy(transMat).Add(dBText.Position.GetAsVector());
            end = end.TransformBy(transMat).Add(dBText.Position.GetAsVector());
            // vector3D is the text's up direction in the XY plane, rotation 0 giving (0,1,0);
            // crossing it with normal (0,0,1) gives widthDir (1,0,0).
            Vector3d vector3D = new Vector3d(-Math.Sin(dBText.Rotation), Math.Cos(dBText.Rotation), 0);
            Vector3d widthDir = vector3D.CrossProduct(dBText.Normal);
            // width is the corner-to-corner span projected onto widthDir.
            double width = Math.Abs(start.GetAsVector().Subtract(end.GetAsVector()).DotProduct(widthDir));
            start.Add(widthDir * width);
            end.Subtract(widthDir * width);

            // Z is dropped, giving a flat box spanned by the two transformed corners.
            return new Extents3d(new Point3d(start.X, start.Y, 0), new Point3d(end.X, end.Y, 0));
        }
    }
}
