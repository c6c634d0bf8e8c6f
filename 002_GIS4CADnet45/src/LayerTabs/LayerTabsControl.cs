/*
 * A WinForms user control that shows one bottom-aligned tab per AutoCAD layer, each filled by an
 * EntityTableControl built from the layer name. A tab's Name is the layer's ObjectId string, and
 * that key ties ShowLayer and HandleErasedEntities together. _shownLayers records which layers
 * already have a tab, so ShowLayer selects the existing tab instead of adding a second one.
 * HandleErasedEntities groups erased entities by their layer id and passes each group's ids to the
 * matching tab's table to drop those rows.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using System.Windows.Forms;
using System.Linq;
using EntityTableTools;

namespace LayerTabs
{
    internal class LayerTabsControl : UserControl
    {
        /// <summary>
        /// Layers that already have a tab; ShowLayer checks it before creating one and adds to it
        /// after the tab is added.
        /// </summary>
        private List<LayerTableRecord> _shownLayers;

        private System.ComponentModel.IContainer components = null;

        private TabControl tabPages;

        /// <summary>
        /// Tabbed Form created at runtime.
        /// </summary>
        public LayerTabsControl()
        {
            _shownLayers = new List<LayerTableRecord>();

            InitializeComponent();
        }

        /// <summary>
        /// Activate a tab given a layer table record.
        /// </summary>
        internal void ShowLayer(LayerTableRecord selectedLayer)
        {
            if (_shownLayers.Contains(selectedLayer))
            {
                for (int i = 0; i < tabPages.TabPages.Count; i++)
                {
                    TabPage tabPage = tabPages.TabPages[i];
                    // Matches the Name assigned when the tab was created, the layer's ObjectId as
                    // a string.
                    if (tabPage.Name == selectedLayer.Id.ToString())
                    {
                        tabPages.SelectTab(i);
                        return;
                    }
                }
                // A listed layer with no matching tab is left as it is, and no new tab is created.
                return;
            }

            EntityTableControl editDlg = new EntityTableControl(selectedLayer.Name);
            editDlg.Dock = DockStyle.Fill;

            TabPage pg = new TabPage(selectedLayer.Name);
            pg.Name = selectedLayer.Id.ToString();
            pg.Controls.Add(editDlg);
            tabPages.TabPages.Add(pg);
            tabPages.SelectTab(pg);
            _shownLayers.Add(selectedLayer);
        }

        /// <summary>
        /// Remove any entities being edited that have been erased.
        /// </summary>
        internal void HandleErasedEntities(List<Entity> erasedEntities)
        {
            // Each group holds the erased entities of one layer; three erased entities, two on
            // layer A and one on B, give two groups and two table updates.
            foreach (var my in from my in erasedEntities
                               group my by my.LayerId into g
                               select g)
            {
                var layerId = my.Key;
                foreach (TabPage pg in tabPages.TabPages)
                {
                    if (pg.Name == layerId.ToString())
                    {
                        // Only a tab whose single control is the table is updated; any other tab
                        // for that layer is skipped.
                        if (pg.Controls.Count != 1) break;

                        List<ObjectId> needRemoveIds = new List<ObjectId>();
                        foreach (Entity myEntity in my)
                        {
                            needRemoveIds.Add(myEntity.Id);
                        }

                        (pg.Controls[0] as EntityTableControl).RemoveRows(needRemoveIds);

                        // Layer ids are unique among tab names, so the search stops at the first
                        // match.
                        break;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is never assigned here, so only the base disposal runs unless it is set
            // elsewhere.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tabPages = new TabControl();
            this.SuspendLayout();
            // 
            // tabPages
            // 
            this.tabPages.Alignment = TabAlignment.Bottom;
            this.tabPages.Dock = DockStyle.Fill;
            this.tabPages.Location = new System.Drawing.Point(0, 0);
            this.tabPages.Name = "tabPages";
            this.tabPages.SelectedIndex = 0;
            this.tabPages.Size = new System.Drawing.Size(1080, 390);
            this.tabPages.TabIndex = 0;
            // 
            // LayerTabsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.tabPages);
            this.Name = "LayerTabsControl";
            this.Size = new System.Drawing.Size(1080, 390);
            this.ResumeLayout(false);
        }
    }
}
