/*
 * Shows the entities of one layer as a read-only grid built from their XData, with row filtering
 * and removal of erased entities. The constructor reads the layer's key field from the layer
 * record, opens the entities in one read transaction and turns them into a table whose last column
 * holds each entity's handle. The database's erase event forwards erased entities to the shared
 * attribute tables control in PluginSettings, and RemoveRows drops rows by matching that handle
 * column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using CadLayers;
using EntityDataAccess;
using Host;

namespace EntityTableTools
{
    // The attribute table of one layer: one row per entity, one column per XData field.
    internal class EntityTableControl : UserControl
    {
        private DataTable table;

        private ToolStrip toolStrip;

        private ToolStripButton filterButton;

        private DataGridView grid;

        public EntityTableControl(string layerName)
        {
            InitializeComponent();
            List<Entity> entities = new List<Entity>();
            object keyField = XDataExtensions.GetXDataValue(LayerCommands.GetLayerId(layerName), PluginSettings.KeyFieldRegApp);
            Database database = PluginSettings.GetWorkingDatabase();
            using (Transaction transaction = database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in LayerCommands.SelectEntitiesOnLayer(layerName))
                {
                    entities.Add((Entity)transaction.GetObject(id, OpenMode.ForRead));
                }
                table = XDataExtensions.EntitiesToDataTable(entities, keyField);
                transaction.Commit();
            }
            // Keeps the handle column out of the grid while leaving it in the table for
            // RemoveRows.
            table.Columns[table.Columns.Count - 1].ColumnMapping = MappingType.Hidden;
            grid.DataSource = table;
            // Unsubscribing first keeps a single subscription on the database when several tables
            // are opened; because the handler is static, the removal matches it.
            database.ObjectErased -= Database_ObjectErased;
            database.ObjectErased += Database_ObjectErased;
        }

        // Drops the rows of the given (erased) entities.
        public void RemoveRows(List<ObjectId> ids)
        {
            DataColumn handleColumn = table.Columns[table.Columns.Count - 1];
            foreach (ObjectId id in ids)
            {
                // Compares the handle as a number, e.g. handle 0x2A gives the filter [name] = 42.
                // Select returns an array, so removing rows inside the loop is fine.
                foreach (DataRow row in table.Select("[" + handleColumn.ColumnName + "] = " + id.Handle.Value))
                {
                    table.Rows.Remove(row);
                }
            }
        }

        private static void Database_ObjectErased(object sender, ObjectErasedEventArgs e)
        {
            Entity entity = e.DBObject as Entity;
            // Reacts only to real erasures of entities (e.Erased true), and only while the
            // attribute tables exist.
            if (e.Erased && entity != null && PluginSettings.AttributeTables != null)
            {
                PluginSettings.AttributeTables.HandleErasedEntities(new List<Entity> { entity });
            }
        }

        private void filterButton_Click(object sender, EventArgs e)
        {
            FilterDialogs.ConditionsWindow window = new FilterDialogs.ConditionsWindow(table);
            if (Autodesk.AutoCAD.ApplicationServices.Application.ShowModalWindow(window) == true)
            {
                // The filter applies only on OK and acts on the default view, so the table itself
                // keeps every row.
                table.DefaultView.RowFilter = window.BuildConditionText();
            }
        }

        private void InitializeComponent()
        {
            toolStrip = new ToolStrip();
            filterButton = new ToolStripButton();
            grid = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            toolStrip.SuspendLayout();
            SuspendLayout();
            filterButton.Text = "筛选";
            filterButton.Click += filterButton_Click;
            toolStrip.Items.Add(filterButton);
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            Controls.Add(grid);
            Controls.Add(toolStrip);
            Size = new System.Drawing.Size(600, 360);
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            toolStrip.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
