/*
 * Provides a show-all check box with its label that sets IsVisible on every layer toggle in the
 * parent panel's list to the box's state. SetParentPanel must be given a panel before the box
 * changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace LayerToggles
{
	internal class LayerToggleBar : UserControl
	{
		private LayerPanels.LayerPanel parentPanel;

		private CheckBox showAllCheckBox;

		private Label showAllLabel;

		private IContainer components;

		public LayerToggleBar()
		{
			InitializeComponent();
		}

		public LayerPanels.LayerPanel GetParentPanel()
		{
			return parentPanel;
		}

		public void SetParentPanel(LayerPanels.LayerPanel value)
		{
			parentPanel = value;
		}

		private void showAllCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The box starts checked, so the first uncheck sets every listed toggle's IsVisible to
			// false and checking it again sets them all to true.
			foreach (object control in GetParentPanel().GetLayerListPanel().Controls)
			{
				(control as LayerVisibility.LayerToggleControl).IsVisible = showAllCheckBox.Checked;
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
			showAllCheckBox = new System.Windows.Forms.CheckBox();
			showAllLabel = new System.Windows.Forms.Label();
			SuspendLayout();
			showAllCheckBox.AutoSize = true;
			showAllCheckBox.Checked = true;
			showAllCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
			showAllCheckBox.Location = new System.Drawing.Point(0, 8);
			showAllCheckBox.Margin = new System.Windows.Forms.Padding(6);
			showAllCheckBox.Name = StringResources.StringResources.GetString(7324);
			showAllCheckBox.Size = new System.Drawing.Size(28, 27);
			showAllCheckBox.TabIndex = 0;
			showAllCheckBox.UseVisualStyleBackColor = true;
			showAllCheckBox.CheckedChanged += new System.EventHandler(showAllCheckBox_CheckedChanged);
			showAllLabel.AutoSize = true;
			showAllLabel.Location = new System.Drawing.Point(26, 6);
			showAllLabel.Margin = new System.Windows.Forms.Padding(6, 0, 6, 0);
			showAllLabel.Name = StringResources.StringResources.GetString(7356);
			showAllLabel.Size = new System.Drawing.Size(214, 24);
			showAllLabel.TabIndex = 1;
			showAllLabel.Text = StringResources.StringResources.GetString(7372);
			AutoScaleDimensions = new System.Drawing.SizeF(12f, 24f);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			Controls.Add(showAllLabel);
			Controls.Add(showAllCheckBox);
			Margin = new System.Windows.Forms.Padding(6);
			Name = StringResources.StringResources.GetString(7394);
			Size = new System.Drawing.Size(370, 42);
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
