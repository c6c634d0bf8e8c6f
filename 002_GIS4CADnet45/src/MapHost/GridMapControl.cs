/*
 * Hosts a map control inside a user control. The constructor only runs the designer setup, which
 * wires the Load handler. The map control is created, added, docked to fill and given its base map
 * from a string resource only when Load fires.
 */
using System;
using System.Windows.Forms;
using GISSaaS.Controls;

namespace MapHost
{
    internal class MapHostControl : UserControl
    {
        public MapHostControl()
        {
            InitializeComponent();
        }

        private void MapHostControl_Load(object sender, EventArgs e)
        {
            // The map control is created here rather than in the constructor, so mapControl stays
            // null until the control is first loaded.
            mapControl = new MapControl();
            Controls.Add(mapControl);
            mapControl.Dock = DockStyle.Fill;
            mapControl.LoadBaseMap(StringResources.StringResources.GetString(8446));
        }

        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // MapHostControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            Name = StringResources.StringResources.GetString(8458);
            Size = new System.Drawing.Size(768, 696);
            Load += MapHostControl_Load;
            ResumeLayout(false);
        }

        #endregion

        private MapControl mapControl;
    }
}
