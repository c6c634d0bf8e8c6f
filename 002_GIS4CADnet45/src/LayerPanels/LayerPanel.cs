/*
 * Shows the working drawing's layers as a name-sorted, scrollable list of per-layer toggle
 * controls, under a toolbar that holds a show-all toggle bar and a refresh button. Layers are read
 * when the control loads and again on each refresh, which disposes the current list before
 * rebuilding it. The toggle bar is given this panel as its parent so that its show-all box can
 * reach the layer list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace LayerPanels
{
	internal class LayerPanel : UserControl
	{
		private LayerToggles.LayerToggleBar layerToggleBar;

		private FlowLayoutPanel layerListPanel;

		private IContainer components;

		private FlowLayoutPanel toolbarPanel;

		private Button refreshButton;

		private SplitContainer splitContainer;

		public LayerPanel()
		{
			InitializeComponent();
			// InitializeComponent leaves the bar's parent set to null, so this assignment must
			// come after it, or the bar's show-all handler would have no panel to reach.
			layerToggleBar.SetParentPanel(this);
		}

		public FlowLayoutPanel GetLayerListPanel()
		{
			return layerListPanel;
		}

		public void SetLayerListPanel(FlowLayoutPanel value)
		{
			layerListPanel = value;
		}

		private void LayerPanel_Load(object sender, EventArgs e)
		{
			LoadLayers();
		}

		private void LoadLayers()
		{
			// Each layer record is opened read-only and collected first, then one toggle control
			// per record is added in name order, so layers "B" and "A" appear as A then B.
			using (Transaction transaction = Host.PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction())
			{
				LayerTable layerTable = (LayerTable)transaction.GetObject(Host.PluginSettings.GetWorkingDatabase().LayerTableId, OpenMode.ForRead);
				List<LayerTableRecord> list = new List<LayerTableRecord>();
				foreach (ObjectId item in layerTable)
				{
					LayerTableRecord layerTableRecord = (LayerTableRecord)transaction.GetObject(item, OpenMode.ForRead);
					if (layerTableRecord != null)
					{
						list.Add(layerTableRecord);
					}
				}
				foreach (LayerTableRecord item2 in list.OrderBy((LayerTableRecord x) => x.Name))
				{
					LayerVisibility.LayerToggleControl c = new LayerVisibility.LayerToggleControl(item2);
					GetLayerListPanel().Controls.Add(c);
				}
				transaction.Commit();
			}
		}

		public void RefreshLayers()
		{
			// The controls are copied to a list before disposing because disposing a child control
			// removes it from the Controls collection being enumerated.
			foreach (Control control in GetLayerListPanel().Controls.Cast<Control>().ToList())
			{
				control.Dispose();
			}
			GetLayerListPanel().Controls.Clear();
			LoadLayers();
		}

		private void refreshButton_Click(object sender, EventArgs e)
		{
			RefreshLayers();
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
			layerListPanel = new System.Windows.Forms.FlowLayoutPanel();
			splitContainer = new System.Windows.Forms.SplitContainer();
			toolbarPanel = new System.Windows.Forms.FlowLayoutPanel();
			refreshButton = new System.Windows.Forms.Button();
			layerToggleBar = new LayerToggles.LayerToggleBar();
			((System.ComponentModel.ISupportInitialize)(splitContainer)).BeginInit();
			splitContainer.Panel1.SuspendLayout();
			splitContainer.Panel2.SuspendLayout();
			splitContainer.SuspendLayout();
			toolbarPanel.SuspendLayout();
			SuspendLayout();
			layerListPanel.AutoScroll = true;
			layerListPanel.AutoScrollMinSize = new System.Drawing.Size(30, 30);
			layerListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			layerListPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			layerListPanel.Location = new System.Drawing.Point(0, 0);
			layerListPanel.Margin = new System.Windows.Forms.Padding(6);
			layerListPanel.Name = StringResources.StringResources.GetString(7138);
			layerListPanel.Size = new System.Drawing.Size(684, 843);
			layerListPanel.TabIndex = 0;
			splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			splitContainer.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			splitContainer.Location = new System.Drawing.Point(0, 0);
			splitContainer.Margin = new System.Windows.Forms.Padding(6);
			splitContainer.Name = StringResources.StringResources.GetString(7174);
			splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			splitContainer.Panel1.Controls.Add(toolbarPanel);
			splitContainer.Panel2.Controls.Add(layerListPanel);
			splitContainer.Size = new System.Drawing.Size(684, 898);
			splitContainer.SplitterDistance = 47;
			splitContainer.SplitterWidth = 8;
			splitContainer.TabIndex = 2;
			toolbarPanel.Controls.Add(layerToggleBar);
			toolbarPanel.Controls.Add(refreshButton);
			toolbarPanel.Location = new System.Drawing.Point(6, 6);
			toolbarPanel.Margin = new System.Windows.Forms.Padding(6);
			toolbarPanel.Name = StringResources.StringResources.GetString(7208);
			toolbarPanel.Size = new System.Drawing.Size(672, 45);
			toolbarPanel.TabIndex = 0;
			refreshButton.Location = new System.Drawing.Point(271, 3);
			refreshButton.Name = StringResources.StringResources.GetString(7244);
			refreshButton.Size = new System.Drawing.Size(85, 35);
			refreshButton.TabIndex = 2;
			refreshButton.Text = StringResources.StringResources.GetString(7268);
			refreshButton.UseVisualStyleBackColor = true;
			refreshButton.Click += new System.EventHandler(refreshButton_Click);
			layerToggleBar.Location = new System.Drawing.Point(6, 0);
			layerToggleBar.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			layerToggleBar.Name = StringResources.StringResources.GetString(7276);
			layerToggleBar.SetParentPanel(null);
			layerToggleBar.Size = new System.Drawing.Size(256, 52);
			layerToggleBar.TabIndex = 1;
			AutoScaleDimensions = new System.Drawing.SizeF(12f, 24f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			AutoScroll = true;
			AutoScrollMinSize = new System.Drawing.Size(30, 30);
			Controls.Add(splitContainer);
			Margin = new System.Windows.Forms.Padding(6);
			Name = StringResources.StringResources.GetString(7304);
			Size = new System.Drawing.Size(684, 898);
			Load += new System.EventHandler(LayerPanel_Load);
			splitContainer.Panel1.ResumeLayout(false);
			splitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(splitContainer)).EndInit();
			splitContainer.ResumeLayout(false);
			toolbarPanel.ResumeLayout(false);
			ResumeLayout(false);
		}
	}
}
