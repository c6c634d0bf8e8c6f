/*
 * Dockable panel that lists every layer of the working database in a checked list, where a
 * checkmark means the layer is neither off, hidden nor frozen. Ticking or unticking a row sets
 * that layer's visibility through LayerCommands and redraws the editor. A right-click selects the
 * row under the pointer and opens a context menu. From that menu the layer's entities can be shown
 * in the shared search palette, or the layer can be exported. The list is filled on Load and
 * rebuilt by RefreshLayers, which the refresh button calls.
 */
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.DatabaseServices;
using AutoCadGisExport;
using CadLayers;
using EntityTableTools;
using Host;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LayerPalette
{
    /// <summary>
    /// 图层管理控件
    /// </summary>
    internal class LayerPanel : UserControl
    {
        /// <summary>
        /// Win32 mouse_event, used here to send a left click at the pointer.
        /// </summary>
        [DllImport("user32", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall, EntryPoint = "mouse_event")]
        private static extern int MouseEvent(int dwFlags, int dx, int dy, int dwData, int dwExtraInfo);

        [DllImport("user32", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall, EntryPoint = "SetCursorPos")]
        public static extern void SetCursorPos(int x, int y);

        public LayerPanel()
        {
            this.InitializeComponent();
        }

        private void LayerPanel_Load(object sender, EventArgs e)
        {
            this.LoadLayers();
        }

        /// <summary>
        /// Items are appended, so any call after the first needs the list cleared beforehand, as
        /// RefreshLayers does.
        /// </summary>
        private void LoadLayers()
        {
            using (Transaction transaction = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in (transaction.GetObject((PluginSettings.GetWorkingDatabase().LayerTableId), OpenMode.ForRead) as LayerTable))
                {
                    LayerTableRecord layerTableRecord = transaction.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
                    // Any one of off, hidden or frozen is enough for the layer to start unchecked.
                    if (layerTableRecord.IsOff || layerTableRecord.IsHidden || layerTableRecord.IsFrozen)
                    {
                        this.layerListBox.Items.Add(layerTableRecord.Name, false);
                    }
                    else
                    {
                        this.layerListBox.Items.Add(layerTableRecord.Name, true);
                    }
                }
            }
        }

        public void RefreshLayers()
        {
            this.layerListBox.Items.Clear();
            this.LoadLayers();
        }

        private void RefreshButton_Click(object sender, EventArgs e)
        {
            this.RefreshLayers();
        }

        private void LayerListBox_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click does not select a list row, so a left press and release
                // (mouse_event flags 2 and 4) are sent at the pointer to select the row under it;
                // the menu handlers then read SelectedIndex.
                LayerPanel.SetCursorPos(Control.MousePosition.X, Control.MousePosition.Y);
                LayerPanel.MouseEvent(2, 0, 0, 0, 0);
                LayerPanel.MouseEvent(4, 0, 0, 0, 0);
                this.layerContextMenu.Show(this.layerListBox, new System.Drawing.Point(e.X, e.Y));
            }
        }

        private void ShowTableMenuItem_Click(object sender, EventArgs e)
        {
            // With no row selected, the menu action does nothing.
            if (this.layerListBox.SelectedIndex == -1)
            {
                return;
            }
            string text = this.layerListBox.Items[this.layerListBox.SelectedIndex].ToString();
            // The palette is shared through PluginSettings and created once; on later calls the
            // earlier table is removed first so the new one lands at index 0, which Activate(0)
            // relies on.
            if (PluginSettings.SearchPalette == null)
            {
                PluginSettings.SearchPalette = new PaletteSet(StringResources.StringResources.GetString(9810));
            }
            else if (LayerPanel.entityTableControl != null && PluginSettings.SearchPalette.Count > 0)
            {
                PluginSettings.SearchPalette.Remove(0);
            }
            // The field is static, so it holds the last table created by any LayerPanel instance.
            LayerPanel.entityTableControl = new EntityTableControl(text);
            PluginSettings.SearchPalette.Add(StringResources.StringResources.GetString(9820), LayerPanel.entityTableControl);
            PluginSettings.SearchPalette.Activate(0);
            PluginSettings.SearchPalette.Visible = true;
            PluginSettings.SearchPalette.Size = new System.Drawing.Size(600, 400);
            PluginSettings.SearchPalette.Dock = DockSides.Bottom;
            PluginSettings.SearchPalette.KeepFocus = true;
        }

        private void LayerListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // ItemCheck fires before the check state changes, so the new state is taken from
            // e.NewValue and not from the list.
            LayerCommands.SetLayerVisibility(this.layerListBox.Items[e.Index].ToString(), e.NewValue == CheckState.Checked);
            PluginSettings.GetActiveEditor().UpdateScreen();
        }

        private void ExportLayerMenuItem_Click(object sender, EventArgs e)
        {
            if (this.layerListBox.SelectedIndex == -1)
            {
                return;
            }
            // The export runs for the selected layer alone, passed as a one-item list.
            string item = this.layerListBox.Items[this.layerListBox.SelectedIndex].ToString();
            LayerExporter.RunExport(new List<string>
            {
                item
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button7 = new System.Windows.Forms.Button();
            this.button8 = new System.Windows.Forms.Button();
            this.button9 = new System.Windows.Forms.Button();
            this.refreshButton = new System.Windows.Forms.Button();
            this.button5 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.layerContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.showTableMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.layerListBox = new System.Windows.Forms.CheckedListBox();
            this.exportLayerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.updateLayerSidesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.resetLayerSideMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.layerContextMenu.SuspendLayout();
            this.SuspendLayout();
            this.button7.Location = new System.Drawing.Point(343, 6);
            this.button7.Name = StringResources.StringResources.GetString(9834);
            this.button7.Size = new System.Drawing.Size(66, 45);
            this.button7.TabIndex = 12;
            this.button7.Text = StringResources.StringResources.GetString(9856);
            this.button7.UseVisualStyleBackColor = true;
            this.button8.Location = new System.Drawing.Point(275, 6);
            this.button8.Name = StringResources.StringResources.GetString(9864);
            this.button8.Size = new System.Drawing.Size(66, 45);
            this.button8.TabIndex = 11;
            this.button8.Text = StringResources.StringResources.GetString(9886);
            this.button8.UseVisualStyleBackColor = true;
            this.button9.Location = new System.Drawing.Point(208, 6);
            this.button9.Name = StringResources.StringResources.GetString(9894);
            this.button9.Size = new System.Drawing.Size(66, 45);
            this.button9.TabIndex = 10;
            this.button9.Text = StringResources.StringResources.GetString(9924);
            this.button9.UseVisualStyleBackColor = true;
            this.refreshButton.Location = new System.Drawing.Point(141, 6);
            this.refreshButton.Name = StringResources.StringResources.GetString(9932);
            this.refreshButton.Size = new System.Drawing.Size(66, 45);
            this.refreshButton.TabIndex = 9;
            this.refreshButton.Text = StringResources.StringResources.GetString(9956);
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.RefreshButton_Click);
            this.button5.Location = new System.Drawing.Point(7, 6);
            this.button5.Name = StringResources.StringResources.GetString(9964);
            this.button5.Size = new System.Drawing.Size(66, 45);
            this.button5.TabIndex = 7;
            this.button5.Text = StringResources.StringResources.GetString(9994);
            this.button5.UseVisualStyleBackColor = true;
            this.button4.Location = new System.Drawing.Point(74, 6);
            this.button4.Name = StringResources.StringResources.GetString(10002);
            this.button4.Size = new System.Drawing.Size(66, 45);
            this.button4.TabIndex = 8;
            this.button4.Text = StringResources.StringResources.GetString(10030);
            this.button4.UseVisualStyleBackColor = true;
            this.layerContextMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.layerContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.showTableMenuItem,
            this.updateLayerSidesMenuItem,
            this.exportLayerMenuItem,
            this.resetLayerSideMenuItem});
            this.layerContextMenu.Name = StringResources.StringResources.GetString(10038);
            this.layerContextMenu.Size = new System.Drawing.Size(301, 200);
            this.showTableMenuItem.Font = new System.Drawing.Font(StringResources.StringResources.GetString(10076), 8F);
            this.showTableMenuItem.Name = StringResources.StringResources.GetString(10116);
            this.showTableMenuItem.Size = new System.Drawing.Size(300, 38);
            this.showTableMenuItem.Text = StringResources.StringResources.GetString(10164);
            this.showTableMenuItem.Click += new System.EventHandler(this.ShowTableMenuItem_Click);
            this.layerListBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.layerListBox.CheckOnClick = true;
            this.layerListBox.FormattingEnabled = true;
            this.layerListBox.Location = new System.Drawing.Point(0, 57);
            this.layerListBox.Name = StringResources.StringResources.GetString(10178);
            this.layerListBox.Size = new System.Drawing.Size(485, 996);
            this.layerListBox.TabIndex = 15;
            this.layerListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.LayerListBox_ItemCheck);
            this.layerListBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LayerListBox_MouseDown);
            this.exportLayerMenuItem.Name = StringResources.StringResources.GetString(10200);
            this.exportLayerMenuItem.Size = new System.Drawing.Size(300, 38);
            this.exportLayerMenuItem.Text = StringResources.StringResources.GetString(10242);
            this.exportLayerMenuItem.Click += new System.EventHandler(this.ExportLayerMenuItem_Click);
            this.updateLayerSidesMenuItem.Name = StringResources.StringResources.GetString(10250);
            this.updateLayerSidesMenuItem.Size = new System.Drawing.Size(300, 38);
            this.updateLayerSidesMenuItem.Text = StringResources.StringResources.GetString(10298);
            this.resetLayerSideMenuItem.Name = StringResources.StringResources.GetString(10312);
            this.resetLayerSideMenuItem.Size = new System.Drawing.Size(300, 38);
            this.resetLayerSideMenuItem.Text = StringResources.StringResources.GetString(10358);
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.layerListBox);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.button8);
            this.Controls.Add(this.button9);
            this.Controls.Add(this.refreshButton);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.button4);
            this.Name = StringResources.StringResources.GetString(10370);
            this.Size = new System.Drawing.Size(485, 1043);
            this.Load += new System.EventHandler(this.LayerPanel_Load);
            this.layerContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Static so that a later menu click, from this panel or another one, knows that a previous
        /// table occupies the search palette and must be removed.
        /// </summary>
        private static EntityTableControl entityTableControl;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.Button button8;
        private System.Windows.Forms.Button button9;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.ContextMenuStrip layerContextMenu;
        private System.Windows.Forms.ToolStripMenuItem showTableMenuItem;
        private System.Windows.Forms.CheckedListBox layerListBox;
        private System.Windows.Forms.ToolStripMenuItem updateLayerSidesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportLayerMenuItem;
        private System.Windows.Forms.ToolStripMenuItem resetLayerSideMenuItem;
    }
}
