/*
 * Checks that label writing puts one DBText on each entity that has the chosen XData field, made
 * of prefix, value and suffix and placed at the entity's centroid. Each test builds the drawing of
 * LayerPaletteTests.NewDrawing, fills a LayerFieldViewModel, calls LayerTextDialog.WriteLabels and
 * reads the texts back through Texts.
 */
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using CadLayers;
using LayerFieldPicker;
using LayerTextImport;
using Xunit;

namespace GIS4CAD.Tests
{
    // Labels by an XData field (LABELFIELD and the layer palette's 转换为图层地物), on the drawing of LayerPaletteTests.
    [Collection("AutoCAD")]
    public class LayerLabelTests
    {
        /// <summary>
        /// Reads every DBText of the document's model space, in model-space order, in one read-only
        /// transaction; the tests compare these arrays element by element.
        /// </summary>
        private static DBText[] Texts(Document doc)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                BlockTable blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                return modelSpace.Cast<ObjectId>().Select(id => tr.GetObject(id, OpenMode.ForRead)).OfType<DBText>().ToArray();
            }
        }

        [Fact]
        public void EachEntityOfTheLayerGetsPrefixValueAndSuffixAtItsCentroid()
        {
            Document doc = LayerPaletteTests.NewDrawing();
            LayerFieldViewModel viewModel = new LayerFieldViewModel { Layer = "roads" };
            // The field list of roads is lanes then name; fid, which NewDrawing stores on the
            // layer as its key field, is not offered.
            Assert.Equal(new[] { "lanes", "name" }, viewModel.Fields);
            viewModel.Field = "name";
            viewModel.PreText = "路:";
            viewModel.NextText = "。";
            LayerTextDialog.WriteLabels(viewModel);
            DBText[] texts = Texts(doc);
            Assert.Equal(new[] { "路:Main St。", "路:Side St。" }, texts.Select(t => t.TextString));
            // Centroids traced: the line (0,0)-(100,0) gives (50,0) and the line (0,0)-(0,50)
            // gives (0,25).
            Assert.Equal(new[] { new Point3d(50, 0, 0), new Point3d(0, 25, 0) }, texts.Select(t => t.Position));
            Assert.All(texts, t => Assert.Equal(1.0, t.Height));
        }

        [Fact]
        public void OnlyEntitiesWithTheFieldAndOnlyTheSelectedOnesWhenAskedGetALabel()
        {
            Document doc = LayerPaletteTests.NewDrawing();
            // Only Main St carries lanes (4), so Side St gets no text.
            LayerTextDialog.WriteLabels(new LayerFieldViewModel { Layer = "roads", Field = "lanes" });
            Assert.Equal(new[] { "4" }, Texts(doc).Select(t => t.TextString));

            doc = LayerPaletteTests.NewDrawing();
            // The selection prompt reads the second road's handle and a newline from Editor.Input;
            // the input is reset to null right after, so no later prompt reads it.
            Editor.Input = new StringReader(LayerCommands.SelectEntitiesOnLayer("roads")[1].Handle + "\n");
            LayerTextDialog.WriteLabels(new LayerFieldViewModel { Layer = "roads", Field = "name", IsOnlyLabelSelected = true });
            Editor.Input = null;
            Assert.Equal(new[] { "Side St" }, Texts(doc).Select(t => t.TextString));
        }
    }
}
