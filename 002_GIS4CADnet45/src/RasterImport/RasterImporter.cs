/*
 * Imports georeferenced raster images into model space and then manages them. ImportImages reads
 * each image's world file through GetWorldFilePath and ReadWorldFileValues. It places the image
 * from the affine values, clips it with an optional boundary file of points, puts it on a layer
 * and sends it to the bottom of the draw order. The dialog and folder entry points pass on only
 * files that have a world file. The other methods act on entities selected from a layer: hiding
 * the layer, erasing, reordering, and swapping sources to grey copies tracked in colourFiles.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
namespace RasterImport
{
internal class RasterImporter
{
/// <summary>
/// true until the first ImportImages call; it decides which command strings are sent before
/// importing, two on the first call and one on later calls.
/// </summary>
private static bool isFirstImport = true;
internal static List<ObjectId> ImportImages(params string[] filePaths)
{
if (isFirstImport)
{
Host.PluginSettings.GetActiveDocument().SendStringToExecute(StringResources.StringResources.GetString(15038), true, false, false);
Host.PluginSettings.GetActiveDocument().SendStringToExecute(StringResources.StringResources.GetString(15068), true, false, false);
isFirstImport = false;
}
else
{
Host.PluginSettings.GetActiveDocument().SendStringToExecute(StringResources.StringResources.GetString(15098), true, false, false);
}
int progress = 0;
// the meter runs from 0 to the number of paths, and each pass advances it before the file is
// checked, so missing files still count.
Utils.SetApplicationStatusBarProgressMeter(StringResources.StringResources.GetString(15128), 0, filePaths.Length);
List<ObjectId> list = new List<ObjectId>();
foreach (string filePath in filePaths)
{
Utils.SetApplicationStatusBarProgressMeter(progress++);
// pumps pending window messages so the meter can repaint during a long import on the UI thread.
System.Windows.Forms.Application.DoEvents();
if (File.Exists(filePath))
{
Database database = Host.PluginSettings.GetWorkingDatabase();
Editor editor = Host.PluginSettings.GetActiveEditor();
// the lock and transaction cover one image at a time, so each image is committed on its own.
using (DocumentLock documentLock = Host.PluginSettings.GetActiveDocument().LockDocument())
using (Transaction transaction = database.TransactionManager.StartTransaction())
{
// image definitions are kept in the drawing's image dictionary, which is created here if the
// drawing has none yet.
ObjectId imageDictionary = RasterImageDef.GetImageDictionary(database);
if (imageDictionary.IsNull)
{
imageDictionary = RasterImageDef.CreateImageDictionary(database);
}
DBDictionary dBDictionary = transaction.GetObject(imageDictionary, OpenMode.ForRead) as DBDictionary;
RasterImageDef rasterImageDef;
// a new GUID is the dictionary key, so importing the same file twice gives two separate
// definitions.
string guid = Guid.NewGuid().ToString();
ObjectId objectId;
bool isNewDefinition = false;
if (dBDictionary.Contains(guid))
{
objectId = dBDictionary.GetAt(guid);
rasterImageDef = (transaction.GetObject(objectId, OpenMode.ForWrite) as RasterImageDef);
}
else
{
RasterImageDef newImageDef = new RasterImageDef
{
SourceFileName = filePath
};
// loads the image file so the definition knows its pixel size before the entity is placed.
newImageDef.Load();
// the dictionary was opened for read and must be upgraded before SetAt can add the entry.
dBDictionary.UpgradeOpen();
objectId = dBDictionary.SetAt(guid, newImageDef);
// new objects are registered with the transaction so they are committed or discarded along with
// it.
transaction.AddNewlyCreatedDBObject(newImageDef, true);
rasterImageDef = newImageDef;
isNewDefinition = true;
}
BlockTable blockTable = transaction.GetObject(database.BlockTableId, OpenMode.ForRead) as BlockTable;
BlockTableRecord blockTableRecord = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
using (RasterImage rasterImage = new RasterImage())
{
rasterImage.ImageDefId = objectId;
string worldFilePath = GetWorldFilePath(filePath);
// without a world file the image cannot be placed; the whole call returns null, and later paths
// are not imported.
if (!File.Exists(worldFilePath))
{
editor.WriteMessage(StringResources.StringResources.GetString(15140));
return null;
}
// a world file holds six numbers in the order A, D, B, E, C, F: x pixel size, two rotation terms,
// y pixel size, and the map x and y of the upper-left pixel.
double[] worldValues = ReadWorldFileValues(worldFilePath);
double pixelSizeX = worldValues[0];
double rotationY = worldValues[1];
double rotationX = worldValues[2];
double pixelSizeY = worldValues[3];
double originX = worldValues[4];
double originY = worldValues[5];
// pixel (0, ImageHeight) is the bottom-left corner; the affine map x = A·col + B·row + C, y =
// D·col + E·row + F turns it into map coordinates. With A = 0.5, E = -0.5, C = 1000, F = 2000 and
// 400 rows, the corner is (1000, 1800).
Point2d point2d = new Point2d(0.0, rasterImage.ImageHeight);
Point3d lowerLeft = new Point3d(point2d.X * pixelSizeX + point2d.Y * rotationX + originX, point2d.X * rotationY + point2d.Y * pixelSizeY + originY, 0.0);
// the vectors use only the pixel sizes, so the image is placed axis-aligned, and the rotation
// terms affect only the corner above.
Vector3d widthVector = new Vector3d(rasterImage.ImageWidth * pixelSizeX, 0.0, 0.0);
// E is negative in a north-up world file, so negating it makes the height vector point up: 400
// rows at E = -0.5 give (0, 200, 0).
Vector3d heightVector = new Vector3d(0.0, rasterImage.ImageHeight * -pixelSizeY, 0.0);
CoordinateSystem3d orientation = new CoordinateSystem3d(lowerLeft, widthVector, heightVector);
rasterImage.Orientation = orientation;
rasterImage.Rotation = 0.0;
// a file beside the image, with the same name and another extension, supplies an optional clip
// polygon.
string boundaryFilePath = Path.ChangeExtension(filePath, StringResources.StringResources.GetString(15174));
if (File.Exists(boundaryFilePath))
{
try
{
using (StreamReader streamReader = new StreamReader(boundaryFilePath))
{
// empty entries are dropped, so blank lines are ignored; each remaining line must hold x and y,
// parsed with the invariant culture so the decimal mark does not depend on the machine locale.
string[] lines = streamReader.ReadToEnd().Split(new string[3]
{
StringResources.StringResources.GetString(15186),
StringResources.StringResources.GetString(15194),
StringResources.StringResources.GetString(15200)
}, StringSplitOptions.RemoveEmptyEntries);
List<Point3d> boundaryPoints = new List<Point3d>();
foreach (string line in lines)
{
string[] parts = line.Split(new string[1]
{
StringResources.StringResources.GetString(15206)
}, StringSplitOptions.RemoveEmptyEntries);
double x = double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
double y = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
Point3d boundaryPoint = new Point3d(x, y, 0.0);
boundaryPoints.Add(boundaryPoint);
}
// the image is clipped only when at least four points were read, and the ring is closed by
// repeating the first point if it is open.
if (boundaryPoints.Count > 3)
{
if (boundaryPoints[0] != boundaryPoints[boundaryPoints.Count - 1])
{
boundaryPoints.Add(boundaryPoints[0]);
}
Point2dCollection point2dCollection = new Point2dCollection();
// clip boundaries are given in pixel space, so each model point is mapped back through the inverse
// of the pixel-to-model transform and then flattened to 2D.
Matrix3d acMat3d = rasterImage.PixelToModelTransform.Inverse();
boundaryPoints.ForEach(delegate (Point3d point)
{
point2dCollection.Add(point.TransformBy(acMat3d).Convert2d(new Plane()));
});
rasterImage.SetClipBoundary(ClipBoundaryType.Poly, point2dCollection);
rasterImage.IsClipped = true;
}
streamReader.Close();
}
}
catch
{
}
}
rasterImage.Color = Color.FromRgb(255, 0, 0);
rasterImage.ImageTransparency = true;
ObjectId imageId = blockTableRecord.AppendEntity(rasterImage);
transaction.AddNewlyCreatedDBObject(rasterImage, true);
// the layer is added to the layer table within the same transaction before the entity's Layer is
// set.
CadLayers.LayerCommands.AddLayerToTable(StringResources.StringResources.GetString(15212), transaction, Host.PluginSettings.GetWorkingDatabase(), null);
rasterImage.Layer = StringResources.StringResources.GetString(15224);
// with reactors on, the association lets the definition track the image that references it.
RasterImage.EnableReactors(true);
rasterImage.AssociateRasterDef(rasterImageDef);
if (isNewDefinition)
{
// only a definition created in this pass is disposed here; one opened through GetObject belongs to
// the transaction.
rasterImageDef.Dispose();
}
rasterImage.Dispose();
// moving the new image to the bottom of model space's draw order keeps existing geometry drawn
// above it.
DrawOrderTable drawOrderTable = transaction.GetObject(blockTableRecord.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
ObjectIdCollection objectIdCollection = new ObjectIdCollection();
objectIdCollection.Add(imageId);
drawOrderTable.MoveToBottom(objectIdCollection);
list.Add(imageId);
}
transaction.Commit();
}
}
}
Utils.RestoreApplicationStatusBar();
return list;
}
/// <summary>
/// maps the upper-cased image extension to its world file extension. Unknown extensions give an
/// empty string, and because File.Exists returns false for that, callers treat the image as having
/// no world file.
/// </summary>
internal static string GetWorldFilePath(string imagePath)
{
string extension = Path.GetExtension(imagePath).ToUpper();
string worldExtension = string.Empty;
if (extension == StringResources.StringResources.GetString(15236) || extension == StringResources.StringResources.GetString(15248))
{
worldExtension = StringResources.StringResources.GetString(15336);
}
else if (extension == StringResources.StringResources.GetString(15262))
{
worldExtension = StringResources.StringResources.GetString(15348);
}
else if (extension == StringResources.StringResources.GetString(15274))
{
worldExtension = StringResources.StringResources.GetString(15360);
}
else if (extension == StringResources.StringResources.GetString(15286) || extension == StringResources.StringResources.GetString(15298))
{
worldExtension = StringResources.StringResources.GetString(15372);
}
else if (extension == StringResources.StringResources.GetString(15312))
{
worldExtension = StringResources.StringResources.GetString(15384);
}
else if (extension == StringResources.StringResources.GetString(15324))
{
worldExtension = StringResources.StringResources.GetString(15396);
}
if (worldExtension == string.Empty)
{
return string.Empty;
}
// ChangeExtension keeps the folder and base name, so the world file must sit beside the image.
return Path.ChangeExtension(imagePath, worldExtension);
}
/// <summary>
/// splits the whole file on the separator strings and parses every token with the invariant
/// culture. A non-numeric token throws FormatException, and ImportImages indexes the first six
/// values.
/// </summary>
internal static double[] ReadWorldFileValues(string worldFilePath)
{
double[] result;
using (StreamReader streamReader = new StreamReader(worldFilePath))
{
result = Array.ConvertAll(streamReader.ReadToEnd().Split(new string[3]
{
StringResources.StringResources.GetString(15408),
StringResources.StringResources.GetString(15416),
StringResources.StringResources.GetString(15422)
}, StringSplitOptions.RemoveEmptyEntries), new Converter<string, double>(value => double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)));
}
return result;
}
/// <summary>
/// returns the paths in the folder that end with either suffix, comparing case-sensitively, or null
/// when the folder does not exist.
/// </summary>
private static string[] FindImageFiles(string folderPath)
{
if (Directory.Exists(folderPath))
{
List<string> list = new List<string>();
string[] files = Directory.GetFiles(folderPath);
foreach (string file in files)
{
if (file.EndsWith(StringResources.StringResources.GetString(15428)) || file.EndsWith(StringResources.StringResources.GetString(15440)))
{
list.Add(file);
}
}
return list.ToArray();
}
return null;
}
/// <summary>
/// turns the layer off rather than freezing it, so its entities stay in the drawing; the commit
/// happens only inside the try, and otherwise the transaction rolls back when disposed.
/// </summary>
internal static void SetLayerVisibility(bool visible = true)
{
DocumentLock documentLock = Host.PluginSettings.GetActiveDocument().LockDocument();
using (Transaction transaction = Host.PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
{
LayerTable layerTable = transaction.GetObject(Host.PluginSettings.GetWorkingDatabase().LayerTableId, OpenMode.ForWrite) as LayerTable;
if (layerTable.Has(StringResources.StringResources.GetString(15452)))
{
try
{
LayerTableRecord layerTableRecord = transaction.GetObject(layerTable[StringResources.StringResources.GetString(15464)], OpenMode.ForWrite) as LayerTableRecord;
layerTableRecord.IsOff = !visible;
transaction.Commit();
}
catch
{
}
}
}
documentLock.Dispose();
}
/// <summary>
/// every erase runs in one transaction, so a failure on any entity skips the commit and nothing is
/// erased.
/// </summary>
internal static void EraseImages()
{
ObjectId[] imageIds = CadLayers.LayerCommands.SelectEntitiesOnLayer(StringResources.StringResources.GetString(15476));
if (imageIds == null || imageIds.Length == 0)
{
return;
}
DocumentLock documentLock = Host.PluginSettings.GetActiveDocument().LockDocument();
using (Transaction transaction = Host.PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
{
try
{
foreach (ObjectId objectId in imageIds)
{
transaction.GetObject(objectId, OpenMode.ForWrite).Erase();
}
transaction.Commit();
}
catch
{
}
}
documentLock.Dispose();
}
/// <summary>
/// true sends the layer's entities to the bottom of model space's draw order, and false sends them
/// to the top.
/// </summary>
internal static void MoveImagesToBottom(bool toBottom = true)
{
ObjectId[] imageIds = CadLayers.LayerCommands.SelectEntitiesOnLayer(StringResources.StringResources.GetString(15488));
if (imageIds == null || imageIds.Length == 0)
{
return;
}
DocumentLock documentLock = Host.PluginSettings.GetActiveDocument().LockDocument();
using (Transaction transaction = Host.PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
{
BlockTable blockTable = transaction.GetObject(Host.PluginSettings.GetWorkingDatabase().BlockTableId, OpenMode.ForRead) as BlockTable;
BlockTableRecord blockTableRecord = transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
DrawOrderTable drawOrderTable = transaction.GetObject(blockTableRecord.DrawOrderTableId, OpenMode.ForWrite) as DrawOrderTable;
ObjectIdCollection objectIds = new ObjectIdCollection(imageIds);
if (toBottom)
{
drawOrderTable.MoveToBottom(objectIds);
}
else
{
drawOrderTable.MoveToTop(objectIds);
}
transaction.Commit();
}
documentLock.Dispose();
}
// the grey copies of colour images, by grey copy
private static readonly Dictionary<string, string> colourFiles = new Dictionary<string, string>();
/// <summary>
/// swaps each image's definition source between its original file and a grey PNG. Because
/// colourFiles keys are grey paths, a definition whose source is a key is currently grey. Each
/// switch to grey writes a new copy, and switching back restores the stored original; Load then
/// rereads the current file.
/// </summary>
internal static void SetGrayscale(bool gray)
{
ObjectId[] imageIds = CadLayers.LayerCommands.SelectEntitiesOnLayer(StringResources.StringResources.GetString(15476));
if (imageIds == null || imageIds.Length == 0)
{
return;
}
DocumentLock documentLock = Host.PluginSettings.GetActiveDocument().LockDocument();
using (Transaction transaction = Host.PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
{
foreach (ObjectId objectId in imageIds)
{
RasterImage rasterImage = transaction.GetObject(objectId, OpenMode.ForRead) as RasterImage;
RasterImageDef rasterImageDef = transaction.GetObject(rasterImage.ImageDefId, OpenMode.ForWrite) as RasterImageDef;
string colourFile;
// a hit means the current source is a grey copy, and colourFile receives the original path.
bool isGray = colourFiles.TryGetValue(rasterImageDef.SourceFileName, out colourFile);
if (gray && !isGray)
{
string grayFile = SaveGrayscaleCopy(rasterImageDef.SourceFileName);
colourFiles.Add(grayFile, rasterImageDef.SourceFileName);
rasterImageDef.SourceFileName = grayFile;
}
else if (!gray && isGray)
{
rasterImageDef.SourceFileName = colourFile;
}
rasterImageDef.Load();
}
transaction.Commit();
}
documentLock.Dispose();
}
/// <summary>
/// writes a grey PNG with a GUID name to the temp folder and keeps each pixel's alpha. Copying into
/// a new Bitmap gives a pixel format that SetPixel accepts even when the source is indexed.
/// </summary>
private static string SaveGrayscaleCopy(string filePath)
{
string grayFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
using (System.Drawing.Image image = System.Drawing.Image.FromFile(filePath))
using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(image))
{
for (int x = 0; x < bitmap.Width; x++)
{
for (int y = 0; y < bitmap.Height; y++)
{
System.Drawing.Color pixel = bitmap.GetPixel(x, y);
// luma weights 0.299, 0.587 and 0.114 in integer thousandths; for example (200, 100, 50) gives
// (59800 + 58700 + 5700) / 1000 = 124.
int grey = (pixel.R * 299 + pixel.G * 587 + pixel.B * 114) / 1000;
bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(pixel.A, grey, grey, grey));
}
}
bitmap.Save(grayFile, System.Drawing.Imaging.ImageFormat.Png);
}
return grayFile;
}
/// <summary>
/// requires an open document. If any picked file lacks a world file, it lists their names and
/// imports nothing; otherwise it imports every file and zooms to extents.
/// </summary>
internal static void ImportImagesFromDialog()
{
if (Host.PluginSettings.GetDocumentManager().Count == 0 || Host.PluginSettings.GetActiveDocument() == null)
{
MessageBox.Show(StringResources.StringResources.GetString(15500));
return;
}
OpenFileDialog openFileDialog = new OpenFileDialog();
openFileDialog.Title = StringResources.StringResources.GetString(15526);
openFileDialog.Filter = StringResources.StringResources.GetString(15556);
openFileDialog.Multiselect = true;
if (openFileDialog.ShowDialog() == DialogResult.OK)
{
bool allHaveWorldFiles = true;
string message = "";
List<string> list = new List<string>();
string[] fileNames = openFileDialog.FileNames;
foreach (string fileName in fileNames)
{
string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
if (!File.Exists(GetWorldFilePath(fileName)))
{
message = message + fileNameWithoutExtension + StringResources.StringResources.GetString(15718);
allHaveWorldFiles = false;
}
else
{
list.Add(fileName);
}
}
if (!allHaveWorldFiles)
{
if (!string.IsNullOrEmpty(message))
{
// drops the last character of the built name list before the closing text is appended.
message = message.Remove(message.Length - 1, 1);
message += StringResources.StringResources.GetString(15724);
}
MessageBox.Show(message);
}
else
{
ImportImages(list.ToArray());
CadTools.AcadHelpers.ZoomExtents();
}
}
}
/// <summary>
/// recurses through subfolders. Each matching file that has a world file gets its own ImportImages
/// call, so the command strings and progress meter are reset per file, and directory access errors
/// propagate.
/// </summary>
internal static void ImportImagesFromFolder(string folderPath)
{
DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
FileInfo[] files = directoryInfo.GetFiles();
foreach (FileInfo fileInfo in files)
{
string extension = Path.GetExtension(fileInfo.FullName).ToLower();
if ((extension == StringResources.StringResources.GetString(15768) || extension == StringResources.StringResources.GetString(15780) || extension == StringResources.StringResources.GetString(15792) || extension == StringResources.StringResources.GetString(15806)) && File.Exists(GetWorldFilePath(fileInfo.FullName)))
{
ImportImages(fileInfo.FullName);
}
}
DirectoryInfo[] directories = directoryInfo.GetDirectories();
foreach (DirectoryInfo subDirectory in directories)
{
ImportImagesFromFolder(subDirectory.FullName);
}
}
internal static void DoNothing(string path)
{
}
}
}
