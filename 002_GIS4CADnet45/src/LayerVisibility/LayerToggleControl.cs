/*
 * Builds a WinForms row for one AutoCAD layer and keeps it in step with the drawing. A checkbox
 * turns the layer on or off inside a locked transaction, and a colour button applies a picked RGB
 * colour. Labels show the layer name and the number of entities on it. Context-menu items open a
 * shared layer-manager palette, zoom to the layer's entities, export the layer, or open a text
 * dialog. The IsBusy flag lets a caller skip the next checkbox change so that a programmatic
 * update is not written back to the database.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LayerVisibility
{
	internal class LayerToggleControl : UserControl
	{
		/// <summary>
		/// Set by the layer constructor or LayerRecord; the click and check handlers read its Id
		/// and Name, so it must be set before they fire.
		/// </summary>
		private LayerTableRecord layerRecord;

		/// <summary>
		/// One-shot guard: when true, the next CheckedChanged clears it and skips the database
		/// write.
		/// </summary>
		private bool isBusy;

		private string layerId;

		private System.ComponentModel.IContainer components;

		private FlowLayoutPanel flowLayoutPanel;

		private CheckBox visibilityCheckBox;

		private Label layerNameLabel;

		private Button colorButton;

		private Label countLabel;

		private System.Windows.Forms.Button layerManagerButton;

		private System.Windows.Forms.ToolTip toolTip;

		private System.Windows.Forms.Button selectButton;

		private ContextMenuStrip contextMenu;

		private ToolStripMenuItem openLayerManagerMenuItem;

		private ToolStripMenuItem selectAllMenuItem;

		private ToolStripMenuItem exportLayerMenuItem;

		private ToolStripMenuItem convertLayerMenuItem;

		/// <summary>
		/// Designer path: no layer is attached and CheckedChanged is never subscribed, so toggling
		/// the box does nothing.
		/// </summary>
		public LayerToggleControl()
		{
            InitializeComponent();
		}

		public LayerTableRecord LayerRecord
		{
			get
			{
				return layerRecord;
			}
			set
			{
				layerRecord = value;
			}
		}

		public bool IsBusy
		{
			get
			{
				return isBusy;
			}
			set
			{
				isBusy = value;
			}
		}

		public LayerToggleControl(LayerTableRecord ltr)
		{
            InitializeComponent();
			layerRecord = ltr;
			// The box is set before the handler is attached, so filling in the initial state does
			// not write back to the layer.
			if (!ltr.IsOff)
			{
				visibilityCheckBox.Checked = true;
			}
			visibilityCheckBox.CheckedChanged += visibilityCheckBox_CheckedChanged;
			layerNameLabel.Text = ltr.Name;
			// Keeps the ObjectId only as text.
			LayerId = ltr.Id.ToString();
			ObjectId[] entityIds = CadLayers.LayerCommands.SelectEntitiesOnLayer(ltr.Name);
			// If the lookup returns null, the count label keeps its designer text.
			if (entityIds != null)
			{
				countLabel.Text = "(" + entityIds.Length + ")";
			}
			// Any failure in the colour-index lookup is swallowed and the button keeps its default
			// colour.
			try
			{
				System.Drawing.Color color = ColorPalette.IndexedColorTable.GetIndexedColor(ltr.Color.ColorIndex);
				colorButton.BackColor = color;
			}
			catch (Exception)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.visibilityCheckBox = new System.Windows.Forms.CheckBox();
            this.colorButton = new System.Windows.Forms.Button();
            this.layerManagerButton = new System.Windows.Forms.Button();
            this.selectButton = new System.Windows.Forms.Button();
            this.layerNameLabel = new System.Windows.Forms.Label();
            this.countLabel = new System.Windows.Forms.Label();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.openLayerManagerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectAllMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportLayerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.convertLayerMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.flowLayoutPanel.SuspendLayout();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel
            // 
            this.flowLayoutPanel.Controls.Add(this.visibilityCheckBox);
            this.flowLayoutPanel.Controls.Add(this.colorButton);
            this.flowLayoutPanel.Controls.Add(this.layerManagerButton);
            this.flowLayoutPanel.Controls.Add(this.selectButton);
            this.flowLayoutPanel.Controls.Add(this.layerNameLabel);
            this.flowLayoutPanel.Controls.Add(this.countLabel);
            this.flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.flowLayoutPanel.Name = "flowLayoutPanel";
            this.flowLayoutPanel.Size = new System.Drawing.Size(434, 26);
            this.flowLayoutPanel.TabIndex = 0;
            // 
            // visibilityCheckBox
            // 
            this.visibilityCheckBox.AutoSize = true;
            this.visibilityCheckBox.Location = new System.Drawing.Point(6, 0);
            this.visibilityCheckBox.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.visibilityCheckBox.Name = "visibilityCheckBox";
            this.visibilityCheckBox.Size = new System.Drawing.Size(28, 27);
            this.visibilityCheckBox.TabIndex = 6;
            this.visibilityCheckBox.UseVisualStyleBackColor = true;
            // 
            // colorButton
            // 
            this.colorButton.Location = new System.Drawing.Point(43, 3);
            this.colorButton.Name = "colorButton";
            this.colorButton.Size = new System.Drawing.Size(23, 23);
            this.colorButton.TabIndex = 10;
            this.toolTip.SetToolTip(this.colorButton, "预览符号");
            this.colorButton.UseVisualStyleBackColor = true;
            this.colorButton.Click += new System.EventHandler(this.colorButton_Click);
            // 
            // layerManagerButton
            // 
            this.layerManagerButton.Font = new System.Drawing.Font("Segoe UI Symbol", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.layerManagerButton.Location = new System.Drawing.Point(72, 3);
            this.layerManagerButton.Name = "layerManagerButton";
            this.layerManagerButton.Size = new System.Drawing.Size(23, 23);
            this.layerManagerButton.TabIndex = 10;
            this.layerManagerButton.Text = "📝";
            this.toolTip.SetToolTip(this.layerManagerButton, "编辑字体");
            this.layerManagerButton.UseVisualStyleBackColor = true;
            this.layerManagerButton.Visible = false;
            this.layerManagerButton.Click += new System.EventHandler(this.openLayerManager_Click);
            // 
            // selectButton
            // 
            this.selectButton.Location = new System.Drawing.Point(101, 3);
            this.selectButton.Name = "selectButton";
            this.selectButton.Size = new System.Drawing.Size(23, 23);
            this.selectButton.TabIndex = 10;
            this.selectButton.Text = "🔍";
            this.toolTip.SetToolTip(this.selectButton, "预览符号");
            this.selectButton.UseVisualStyleBackColor = true;
            this.selectButton.Visible = false;
            this.selectButton.Click += new System.EventHandler(this.selectEntities_Click);
            // 
            // layerNameLabel
            // 
            this.layerNameLabel.AutoSize = true;
            this.layerNameLabel.Location = new System.Drawing.Point(133, 0);
            this.layerNameLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
            this.layerNameLabel.Name = "layerNameLabel";
            this.layerNameLabel.Size = new System.Drawing.Size(58, 24);
            this.layerNameLabel.TabIndex = 7;
            this.layerNameLabel.Text = "label2";
            // 
            // countLabel
            // 
            this.countLabel.AutoSize = true;
            this.countLabel.Location = new System.Drawing.Point(197, 0);
            this.countLabel.Margin = new System.Windows.Forms.Padding(0);
            this.countLabel.Name = "countLabel";
            this.countLabel.Size = new System.Drawing.Size(70, 24);
            this.countLabel.TabIndex = 11;
            this.countLabel.Text = "GraphicsInterface"; 
            // 
            // contextMenu
            // 
            this.contextMenu.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.openLayerManagerMenuItem,
            this.selectAllMenuItem,
            this.exportLayerMenuItem,
            this.convertLayerMenuItem});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(198, 148);
            this.contextMenu.Closed += new System.Windows.Forms.ToolStripDropDownClosedEventHandler(this.contextMenu_Closed);
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // openLayerManagerMenuItem
            // 
            this.openLayerManagerMenuItem.Font = new System.Drawing.Font("Arial Narrow", 8F);
            this.openLayerManagerMenuItem.Name = "openLayerManagerMenuItem";
            this.openLayerManagerMenuItem.Size = new System.Drawing.Size(197, 36);
            this.openLayerManagerMenuItem.Text = "打开图层管理器";
            this.openLayerManagerMenuItem.Click += new System.EventHandler(this.openLayerManager_Click);
            // 
            // selectAllMenuItem
            // 
            this.selectAllMenuItem.Font = new System.Drawing.Font("Arial Narrow", 8F);
            this.selectAllMenuItem.Name = "selectAllMenuItem";
            this.selectAllMenuItem.Size = new System.Drawing.Size(197, 36);
            this.selectAllMenuItem.Text = "选择图层中所有地物";
            this.selectAllMenuItem.Click += new System.EventHandler(this.selectEntities_Click);
            // 
            // exportLayerMenuItem
            // 
            this.exportLayerMenuItem.Font = new System.Drawing.Font("Arial Narrow", 8F);
            this.exportLayerMenuItem.Name = "exportLayerMenuItem";
            this.exportLayerMenuItem.Size = new System.Drawing.Size(197, 36);
            this.exportLayerMenuItem.Text = "显示图层地物查询结果";
            this.exportLayerMenuItem.Click += new System.EventHandler(this.exportLayer_Click);
            // 
            // convertLayerMenuItem
            // 
            this.convertLayerMenuItem.Font = new System.Drawing.Font("Arial Narrow", 8F);
            this.convertLayerMenuItem.Name = "convertLayerMenuItem";
            this.convertLayerMenuItem.Size = new System.Drawing.Size(197, 36);
            this.convertLayerMenuItem.Text = "转换为图层地物";
            this.convertLayerMenuItem.Click += new System.EventHandler(this.convertLayer_Click);
            // 
            // LayerToggleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.contextMenu;
            this.Controls.Add(this.flowLayoutPanel);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "gisheartbeat";
            this.Size = new System.Drawing.Size(434, 26);
            this.flowLayoutPanel.ResumeLayout(false);
            this.flowLayoutPanel.PerformLayout();
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private void colorButton_Click(object sender, EventArgs e)
        {
            ColorDialog colorDialog = new ColorDialog();
            if (colorDialog.ShowDialog() == DialogResult.OK)
            {
                System.Drawing.Color color = colorDialog.Color;
                // The picked colour becomes an AutoCAD true colour; the layer is then updated by
                // name, not by ObjectId.
                Autodesk.AutoCAD.Colors.Color layerColor = Autodesk.AutoCAD.Colors.Color.FromRgb(color.R, color.G, color.B);
                colorButton.BackColor = color;
                CadLayers.LayerCommands.SetLayerColor(layerRecord.Name, layerColor);
            }
        }

        public string LayerName
		{
			get
			{
				return layerNameLabel.Text;
			}
			set
			{
				layerNameLabel.Text = value;
			}
		}
        /// <summary>
        /// Writes the checkbox state to the layer's IsOff flag: checked turns the layer on,
        /// unchecked turns it off.
        /// </summary>
        private void visibilityCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Suppressed change: clears the flag and leaves the layer untouched.
			if (IsBusy)
			{
				IsBusy = false;
				return;
			}
			Document mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
			// AutoCAD requires a document lock before a modeless UI event can change the database.
			DocumentLock documentLock = mdiActiveDocument.LockDocument();
			using (Transaction transaction = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
			{
				// Reopens the layer for write by the Id captured earlier, not through the stored
				// record object.
				LayerTableRecord layer = transaction.GetObject(layerRecord.Id, OpenMode.ForWrite) as LayerTableRecord;
				if (!visibilityCheckBox.Checked)
				{
					layer.IsOff = true;
				}
				else
				{
					layer.IsOff = false;
				}
				transaction.Commit();
				Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();
			}
			documentLock.Dispose();
			// Cleared on the normal path as well, so the guard never outlives one change.
			IsBusy = false;
		}

		public string LayerId
		{
			get
			{
				return layerId;
			}
			set
			{
				layerId = value;
			}
		}

		public bool IsVisible
		{
			get
			{
				return visibilityCheckBox.Checked;
			}
			set
			{
				// Invoke runs the update on the UI thread and needs the control's handle to exist;
				// changing Checked fires CheckedChanged, so set IsBusy first to avoid a database
				// write.
				base.Invoke(new Action<bool>(SetVisibleChecked), value);
			}
		}

		private void SetVisibleChecked(bool visible)
		{
			visibilityCheckBox.Checked = visible;
		}

		private void openLayerManager_Click(object sender, EventArgs e)
		{
			// The palette and its tab control live in Host.PluginSettings and are shared by all
			// rows: the first click builds and docks them, and later clicks reshow the palette and
			// load this layer. If the palette exists but AttributeTables is null or the palette is
			// empty, nothing happens.
			if (Host.PluginSettings.SearchPalette == null)
			{
				Host.PluginSettings.SearchPalette = new Autodesk.AutoCAD.Windows.PaletteSet("图层管理器");
				Host.PluginSettings.AttributeTables = new LayerTabs.LayerTabsControl();
				Host.PluginSettings.AttributeTables.ShowLayer(LayerRecord);
				Host.PluginSettings.SearchPalette.Add("图层管理器", Host.PluginSettings.AttributeTables);
				Host.PluginSettings.SearchPalette.Activate(0);
				Host.PluginSettings.SearchPalette.Visible = true;
				Host.PluginSettings.SearchPalette.Size = new Size(600, 400);
				Host.PluginSettings.SearchPalette.Dock = Autodesk.AutoCAD.Windows.DockSides.Bottom;
				Host.PluginSettings.SearchPalette.KeepFocus = true;
			}
			else if (Host.PluginSettings.AttributeTables != null && Host.PluginSettings.SearchPalette.Count > 0)
			{
				if (!Host.PluginSettings.SearchPalette.Visible)
				{
					Host.PluginSettings.SearchPalette.Visible = true;
				}
				Host.PluginSettings.AttributeTables.ShowLayer(LayerRecord);
			}
		}

		private void selectEntities_Click(object sender, EventArgs e)
		{
            // Looks the layer up by the label text, so a LayerName that differs from the record's
            // name changes which entities are found.
            ZoomCommands.ZoomCommands2.ZoomToObjects(CadLayers.LayerCommands.SelectEntitiesOnLayer(LayerName));
		}
        /// <summary>
        /// Highlights this row while its menu is open; Closed restores the default colour.
        /// </summary>
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            this.BackColor = System.Drawing.Color.LightBlue;
        }

        private void contextMenu_Closed(object sender, ToolStripDropDownClosedEventArgs e)
		{
            this.BackColor = System.Windows.Forms.Control.DefaultBackColor;
        }
        private void exportLayer_Click(object sender, EventArgs e)
        {
            // The exporter takes a list; here it holds only this layer's name.
            AutoCadGisExport.LayerExporter.RunExport(new System.Collections.Generic.List<string> { this.LayerName });
        }
        private void convertLayer_Click(object sender, EventArgs e)
        {
            LayerTextImport.LayerTextDialog.ShowLayerDialog(this.LayerName);
        }
    }
}
