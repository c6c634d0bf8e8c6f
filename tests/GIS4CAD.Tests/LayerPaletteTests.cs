/*
 * Drives the layer palette the way a user would and checks the drawing it changes. NewDrawing,
 * shared with the label tests, makes a new active document with the layers roads and parks and
 * their XData. ShowPalette runs the palette command and returns its rows, and Field reaches
 * private controls by reflection so the tests can tick, click or read them. IsOff reads a layer's
 * flag in a fresh transaction, after the control's handler has run.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using CadLayers;
using EntityDataAccess;
using LayerVisibility;
using Xunit;

namespace GIS4CAD.Tests
{
    // The layer palette (GISLYRS): a row per layer, the show-all box, the colour button, the attribute tables.
    [Collection("AutoCAD")]
    public class LayerPaletteTests
    {
        // A fresh drawing with the layers roads (red, two lines) and parks (green, one closed polyline), each with XData fields.
        internal static Document NewDrawing()
        {
            // The helpers below take no document, so the new document is made active before any
            // layer or entity goes in.
            Document doc = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.Add(null);
            Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument = doc;
            LayerCommands.EnsureLayer("roads", Color.FromColorIndex(ColorMethod.ByAci, 1));
            LayerCommands.EnsureLayer("parks", Color.FromColorIndex(ColorMethod.ByAci, 3));
            // The roads layer record carries the key field name fid under the regapp
            // KeyFieldRegApp; the attribute table and the field list leave that field out.
            LayerCommands.GetLayerId("roads").SetXDataValue(Host.PluginSettings.KeyFieldRegApp, "fid");
            // Only Main St gets lanes, which leaves a gap in that field for Side St.
            AddEntity(new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0)), "roads", "fid", 1, "name", "Main St", "lanes", 4);
            AddEntity(new Line(new Point3d(0, 0, 0), new Point3d(0, 50, 0)), "roads", "fid", 2, "name", "Side St");
            // A closed 20 by 20 square from (10,10) to (30,30), the only entity of parks.
            Polyline park = new Polyline();
            park.AddVertexAt(0, new Point2d(10, 10), 0, 0, 0);
            park.AddVertexAt(1, new Point2d(30, 10), 0, 0, 0);
            park.AddVertexAt(2, new Point2d(30, 30), 0, 0, 0);
            park.AddVertexAt(3, new Point2d(10, 30), 0, 0, 0);
            park.Closed = true;
            AddEntity(park, "parks", "name", "Green Park");
            return doc;
        }

        /// <summary>
        /// Sets the layer, adds the entity to model space, then writes xdata as name and value
        /// pairs, so "fid", 1, "name", "Main St" gives two entries; an odd count makes xdata[i + 1]
        /// throw.
        /// </summary>
        internal static ObjectId AddEntity(Entity entity, string layer, params object[] xdata)
        {
            entity.Layer = layer;
            ObjectId id = CadUtilities.CadToolkit.AddToModelSpace(entity);
            for (int i = 0; i < xdata.Length; i += 2)
            {
                id.SetXDataValue((string)xdata[i], xdata[i + 1]);
            }
            return id;
        }

        /// <summary>
        /// Reads a non-public instance field by name and casts it; a wrong name makes GetField
        /// return null and the call throw.
        /// </summary>
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Every child of the list panel is cast to a row, one row per layer.
        /// </summary>
        private static List<LayerToggleControl> ShowPalette()
        {
            new Commands.PluginCommands().ShowLayerPalette();
            return Host.PluginSettings.LayerPanel.GetLayerListPanel().Controls.Cast<LayerToggleControl>().ToList();
        }

        private static bool IsOff(Document doc, string layer)
        {
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                return ((LayerTableRecord)tr.GetObject(LayerCommands.GetLayerId(layer), OpenMode.ForRead)).IsOff;
            }
        }

        [Fact]
        public void GislyrsListsEveryLayerSortedByNameWithItsCountAndColour()
        {
            NewDrawing();
            List<LayerToggleControl> rows = ShowPalette();
            // Sorted by name, so layer 0 comes first and roads is row 2.
            Assert.Equal(new[] { "0", "parks", "roads" }, rows.Select(r => r.LayerName));
            Assert.Equal(new[] { "(0)", "(1)", "(2)" }, rows.Select(r => Field<Label>(r, "countLabel").Text));
            // Masking with 0xFFFFFF drops alpha: ACI 3 shows as 0x00FF00, ACI 1 as 0xFF0000 and
            // layer 0 as white.
            Assert.Equal(new[] { 0xFFFFFF, 0x00FF00, 0xFF0000 }, rows.Select(r => Field<Button>(r, "colorButton").BackColor.ToArgb() & 0xFFFFFF));
            Assert.True(rows.All(r => r.IsVisible));
        }

        [Fact]
        public void UntickingARowTurnsItsLayerOffAndTheShowAllBoxSwitchesEveryLayer()
        {
            Document doc = NewDrawing();
            List<LayerToggleControl> rows = ShowPalette();
            Field<CheckBox>(rows[2], "visibilityCheckBox").Checked = false;
            Assert.True(IsOff(doc, "roads"));
            Assert.False(IsOff(doc, "parks"));
            // The show-all box sits on the palette's toggle bar, two private fields deep;
            // unticking it turns every layer off and ticking it turns them all back on.
            CheckBox showAll = Field<CheckBox>(Field<LayerToggles.LayerToggleBar>(Host.PluginSettings.LayerPanel, "layerToggleBar"), "showAllCheckBox");
            showAll.Checked = false;
            Assert.True(new[] { "0", "parks", "roads" }.All(l => IsOff(doc, l)));
            showAll.Checked = true;
            Assert.False(new[] { "0", "parks", "roads" }.Any(l => IsOff(doc, l)));
        }

        [Fact]
        public void TheColourButtonGivesTheLayerThePickedColour()
        {
            Document doc = NewDrawing();
            Button colorButton = Field<Button>(ShowPalette()[2], "colorButton");
            // the colour dialog is answered with OK, keeping its colour: black
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                // The newest open form is taken as the colour dialog.
                Form dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().Last();
                FindButton(dialog, "OK").PerformClick();
            };
            timer.Start();
            colorButton.PerformClick();
            Assert.Equal(System.Drawing.Color.Black.ToArgb(), colorButton.BackColor.ToArgb());
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                Color color = ((LayerTableRecord)tr.GetObject(LayerCommands.GetLayerId("roads"), OpenMode.ForRead)).Color;
                // The pick is stored as a true colour (ByColor), not as an ACI index.
                Assert.Equal(ColorMethod.ByColor, color.ColorMethod);
                Assert.Equal(Color.FromRgb(0, 0, 0).ColorIndex, color.ColorIndex);
            }
        }

        /// <summary>
        /// Searches depth first through nested controls and returns the first Button whose text is
        /// exactly the given one, or null.
        /// </summary>
        private static Button FindButton(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
            {
                Button found = c is Button && c.Text == text ? (Button)c : FindButton(c, text);
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void TheAttributeTableShowsTheXDataFieldsLessTheKeyAndDropsTheRowsOfErasedEntities()
        {
            Document doc = NewDrawing();
            Host.PluginSettings.SearchPalette = null;
            LayerToggleControl roads = ShowPalette()[2];
            Field<ToolStripMenuItem>(roads, "openLayerManagerMenuItem").PerformClick();
            TabPage page = Field<TabControl>(Host.PluginSettings.AttributeTables, "tabPages").SelectedTab;
            Assert.Equal("roads", page.Text);
            DataTable table = (DataTable)Field<DataGridView>(page.Controls[0], "grid").DataSource;
            // Three columns in all, led by name and lanes.
            Assert.Equal(new[] { "name", "lanes" }, table.Columns.Cast<DataColumn>().Take(2).Select(c => c.ColumnName));
            Assert.Equal(3, table.Columns.Count);
            Assert.Equal(new object[] { "Main St", "Side St" }, table.Rows.Cast<DataRow>().Select(r => r["name"]));
            // Side St has no lanes, so its cell holds DBNull.
            Assert.Equal(new object[] { 4, System.DBNull.Value }, table.Rows.Cast<DataRow>().Select(r => r["lanes"]));

            ObjectId first = LayerCommands.SelectEntitiesOnLayer("roads")[0];
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                // The entity is erased in a committed transaction; the same table object, read
                // before, loses that row without being reopened.
                tr.GetObject(first, OpenMode.ForWrite).Erase();
                tr.Commit();
            }
            Assert.Equal(new object[] { "Side St" }, table.Rows.Cast<DataRow>().Select(r => r["name"]));
        }
    }
}
