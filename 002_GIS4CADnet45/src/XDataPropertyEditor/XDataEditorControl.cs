/*
 * A WinForms control that shows the extended data (XData) of one AutoCAD entity in a PropertyGrid.
 * Its buttons add, remove or move XData fields, either on that entity or on every entity of its
 * layer. When loaded, it disables itself unless ClientHelpers.HasActiveVip returns true, then
 * fills the grid through LoadEntityInfo. Each edit handler changes XData through XDataExtensions
 * and then calls LoadEntityInfo again, so the grid shows the new state. Layer-wide edits lock the
 * active document and run in one transaction, committed once after the loop.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using CadLayers;
using EntityDataAccess;
using EntityProperties;
using FieldEditing;
using FieldInput;
using GisClientUtilities;
using Host;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace XDataPropertyEditor {
    internal class XDataEditorControl : UserControl {
        #region Constructors

        public XDataEditorControl() {
            InitializeComponent();
            this.Load += new EventHandler(new_Load);
        }

        /// <summary>
        /// Only stores the entity. The grid is filled later, by the Load handler, not here.
        /// </summary>
        public XDataEditorControl(Entity e) {
            InitializeComponent();
            TargetEntity = e;
            this.Load += new EventHandler(new_Load);
        }
        #endregion Constructors


        #region Properties

        /// <summary>
        /// LoadEntityInfo checks this for null, but the button handlers read its Id and Layer
        /// directly, so they expect it to be set first.
        /// </summary>
        public Autodesk.AutoCAD.DatabaseServices.Entity TargetEntity {
            get; set;
        }


        #endregion Properties

        #region Methods

        public void Reset() {
        }

        /// <summary>
        /// An exception from HasActiveVip counts as no vip. The control is then disabled, but
        /// LoadEntityInfo still runs, so the grid is still filled read-only.
        /// </summary>
        private void new_Load(object sender, EventArgs e) {
            bool vip = false;
            try {
                vip = ClientHelpers.HasActiveVip();
            } catch (Exception) {
                // the sign-in window can't open: no VIP is known
            }
            if (!vip) {
                this.Enabled = false;
            }

            LoadEntityInfo();
        }

        private void Btn_Refresh_Click(object sender, EventArgs e) {
            LoadEntityInfo();
        }

        /// <summary>
        /// Clears the grid when there is no entity, the entity has no XData, or
        /// CreateEntityDataObject returns null. Otherwise PropertyCollector turns the entity and
        /// its data object into the object the grid shows.
        /// </summary>
        private void LoadEntityInfo() {
            if (TargetEntity == null || TargetEntity.XData == null) {
                propertyGrid.SelectedObject = null;
                return;
            }
            var values = ClientHelpers.CreateEntityDataObject(TargetEntity);
            if (values != null) {
                var currentFeatureInfo = PropertyCollector.CollectEntityProperties(TargetEntity, values);
                propertyGrid.SelectedObject = currentFeatureInfo;
            } else {
                propertyGrid.SelectedObject = null;
            }
        }

        /// <summary>
        /// Leaves TargetEntity as it is, so a later Refresh fills the grid again.
        /// </summary>
        public void ClearSelection() {
            propertyGrid.SelectedObject = null;
        }

        /// <summary>
        /// The view model is taken from the dialog's DataContext before the modal window opens and
        /// read after it closes. A DialogResult of null or false means the user cancelled, and
        /// nothing is written.
        /// </summary>
        private void btnAppAttrValueToLayerObj_Click(object sender, EventArgs e) {
            FieldNameWindow dialog = new FieldNameWindow();
            FieldEditorViewModel model = dialog.DataContext as FieldEditorViewModel;
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowModalWindow(dialog);
            if (model.DialogResult.HasValue == false || model.DialogResult.Value == false) {
                return;
            }
            var isAppLayer = model.IsApplyLayerEnties;
            var fieldName = model.FieldName;
            var dxfCode = model.FieldType.Key;
            // With the layer option, every entity on TargetEntity's layer gets the field code. All
            // of them change within one committed transaction.
            if (isAppLayer) {
                var ids = LayerCommands.SelectEntitiesOnLayer(TargetEntity.Layer);
                Document doc = PluginSettings.GetActiveDocument();
                using (DocumentLock docLock = doc.LockDocument())
                using (Transaction trans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction()) {
                    foreach (var id in ids) {
                        XDataExtensions.SetXDataCodeInTransaction(id, fieldName, dxfCode, trans);
                    }
                    trans.Commit();
                }
            } else {
                XDataExtensions.SetXDataCode(TargetEntity.Id, fieldName, dxfCode);
            }

            LoadEntityInfo();
        }

        /// <summary>
        /// The selected grid row's property name is used as the XData application name to remove.
        /// The grid is reloaded in every case, including a cancelled prompt or no selection.
        /// </summary>
        private void btnDeleteExtensionDictionary_Click(object sender, EventArgs e) {
            if (propertyGrid.SelectedGridItem != null) {
                System.Windows.Forms.DialogResult confirm = System.Windows.Forms.MessageBox.Show("msg_sure_to_del", "msg_warning", MessageBoxButtons.OKCancel);
                if (confirm == System.Windows.Forms.DialogResult.OK) {
                    var fieldName = propertyGrid.SelectedGridItem.PropertyDescriptor.Name;
                    XDataExtensions.RemoveXDataAppFromEntity(TargetEntity, fieldName);
                }
            } else {
                MessageBox.Show("msg_sel_attribute", "msg_title_info");
            }
            LoadEntityInfo();
        }

        /// <summary>
        /// For entities that have no "AppVals" application, moves the first data value stored under
        /// "Ext_Atts" to "AppVals". The value keeps its type code.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) {
            var fdn = "Ext_Atts";
            var atts = "AppVals";
            // 是否应用到图层
            if (true) {
                var ids = LayerCommands.SelectEntitiesOnLayer(TargetEntity.Layer);
                Document doc = PluginSettings.GetActiveDocument();
                using (DocumentLock docLock = doc.LockDocument())
                using (Transaction trans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction()) {
                    foreach (var id in ids) {
                        if (!XDataExtensions.HasXDataAppInTransaction(id, atts, trans)) {
                            // 获取ExtendedData字典内容
                            var eDatas = XDataExtensions.GetXData(id, fdn);
                            if (eDatas != null) {
                                // Type code 1001 is the XData application-name group, so this
                                // takes the first real data entry. For example, if 1001 is
                                // followed by a 1040 entry, the 1040 type and its value move to
                                // the new name.
                                var eData = eDatas.AsArray().FirstOrDefault(m => m.TypeCode != 1001);
                                var fieldType = eData.TypeCode;
                                var oldValue = eData.Value;
                                // The old application is removed before the new code and value are
                                // written in the same transaction.
                                XDataExtensions.RemoveXDataAppInTransaction(id, fdn, trans);
                                XDataExtensions.SetXDataCodeInTransaction(id, atts, (Autodesk.AutoCAD.DatabaseServices.DxfCode)fieldType, trans);
                                XDataExtensions.SetXDataValueInTransaction(id, atts, oldValue, trans);
                            }
                        }
                    }
                    trans.Commit();
                }
            } else {
                if (XDataExtensions.HasXDataAppName(TargetEntity, atts) == false) {
                    var eDatas = XDataExtensions.GetXData(TargetEntity.Id, fdn);
                    if (eDatas != null) {
                        var eData = eDatas.AsArray().FirstOrDefault(m => m.TypeCode != 1001);
                        var fieldType = eData.TypeCode;
                        var oldValue = eData.Value;
                        XDataExtensions.RemoveXDataApp(TargetEntity.Id, fdn);
                        XDataExtensions.SetXDataCode(TargetEntity.Id, atts, (Autodesk.AutoCAD.DatabaseServices.DxfCode)fieldType);
                        XDataExtensions.SetXDataValue(TargetEntity.Id, atts, oldValue);
                    }
                }
            }
            LoadEntityInfo();
        }

        /// <summary>
        /// Adds to TargetEntity every distinct XData entry found on its layer. Each entry's value
        /// becomes a field name and its type code becomes the DXF code.
        /// </summary>
        private void synchronizeLayerToolStripMenuItem_Click(object sender, EventArgs e) {
            // The layer scan runs only while PluginSettings.XDataFields is null. After that, later
            // clicks reuse the list built the first time, whatever layer TargetEntity is then on.
            if (PluginSettings.XDataFields == null) {
                PluginSettings.XDataFields = new List<TypedValue>();
                var ids = LayerCommands.SelectEntitiesOnLayer(TargetEntity.Layer);

                // This transaction only reads objects, so it takes no document lock and is never
                // committed.
                using (Transaction trans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction()) {
                    PluginSettings.ProgressMeter = new Autodesk.AutoCAD.Runtime.ProgressMeter();
                    PluginSettings.ProgressMeter.Start("Synchronize Layer Features...");
                    // One meter step per entity, so the limit is the number of selected ids.
                    PluginSettings.ProgressMeter.SetLimit(ids.Length);
                    foreach (var id in ids) {
                        PluginSettings.ProgressMeter.MeterProgress();
                        var exdFeatureInfo = XDataExtensions.GetXDataEntries(trans.GetObject(id, OpenMode.ForRead));

                        if (exdFeatureInfo != null) {
                            foreach (var item in exdFeatureInfo) {
                                // Contains compares TypedValue entries, so an entry shared by
                                // several entities is added once.
                                if (!PluginSettings.XDataFields.Contains(item)) {
                                    PluginSettings.XDataFields.Add(item);
                                }
                            }
                        }
                    }
                    PluginSettings.ProgressMeter.Stop();
                }
            }

            Document doc = PluginSettings.GetActiveDocument();
            using (DocumentLock docLock = doc.LockDocument())
            using (Transaction trans = PluginSettings.GetWorkingDatabase().TransactionManager.StartTransaction()) {
                foreach (var item in PluginSettings.XDataFields) {
                    // The entry's value, turned into a string, is the field name, and its type
                    // code is cast to the DxfCode to set.
                    XDataExtensions.SetXDataCodeInTransaction(TargetEntity.Id, item.Value.ToString(), (Autodesk.AutoCAD.DatabaseServices.DxfCode)item.TypeCode, trans);
                }
                trans.Commit();
            }
            LoadEntityInfo();
        }
        /// <summary>
        /// 清除使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            // The base Dispose runs whether or not components exists.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid sits below the button row at y=32 and is anchored to all four sides, so it
        /// grows with the control. The "Fix Atts" button is hidden, and "Set One Layer" is wired to
        /// the layer-synchronize handler.
        /// </summary>
        private void InitializeComponent() {
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.Btn_Add = new System.Windows.Forms.Button();
            this.btn_del = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.btn_dels = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // propertyGrid
            // 
            this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.propertyGrid.CategoryForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.propertyGrid.HelpVisible = false;
            this.propertyGrid.Location = new System.Drawing.Point(0, 32);
            this.propertyGrid.Margin = new System.Windows.Forms.Padding(6);
            this.propertyGrid.Name = "propertyGrid";
            this.propertyGrid.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.propertyGrid.Size = new System.Drawing.Size(546, 814);
            this.propertyGrid.TabIndex = 1;
            this.propertyGrid.ToolbarVisible = false;
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(5, 3);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(75, 23);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.Btn_Refresh_Click);
            // 
            // Btn_Add
            // 
            this.Btn_Add.Location = new System.Drawing.Point(84, 3);
            this.Btn_Add.Name = "Btn_Add";
            this.Btn_Add.Size = new System.Drawing.Size(111, 23);
            this.Btn_Add.TabIndex = 2;
            this.Btn_Add.Text = "BatchAdd";
            this.Btn_Add.UseVisualStyleBackColor = true;
            this.Btn_Add.Click += new System.EventHandler(this.btnAppAttrValueToLayerObj_Click);
            // 
            // btn_del
            // 
            this.btn_del.Location = new System.Drawing.Point(200, 3);
            this.btn_del.Name = "btn_del";
            this.btn_del.Size = new System.Drawing.Size(111, 23);
            this.btn_del.TabIndex = 2;
            this.btn_del.Text = "Batch Delete";
            this.btn_del.UseVisualStyleBackColor = true;
            this.btn_del.Click += new System.EventHandler(this.btnDeleteExtensionDictionary_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(427, 3);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(111, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Fix Atts";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // btn_dels
            // 
            this.btn_dels.Location = new System.Drawing.Point(316, 3);
            this.btn_dels.Name = "btn_dels";
            this.btn_dels.Size = new System.Drawing.Size(111, 23);
            this.btn_dels.TabIndex = 2;
            this.btn_dels.Text = "Set One Layer";
            this.btn_dels.UseVisualStyleBackColor = true;
            this.btn_dels.Click += new System.EventHandler(this.synchronizeLayerToolStripMenuItem_Click);
            // 
            // BlockInspectorPaletteSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.btn_dels);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.btn_del);
            this.Controls.Add(this.Btn_Add);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.propertyGrid);
            this.Margin = new System.Windows.Forms.Padding(6);
            this.Name = "BlockInspectorPaletteSet";
            this.Size = new System.Drawing.Size(546, 846);
            this.ResumeLayout(false);

        }
        #endregion Methods

        #region Fields

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Every handler ends by resetting SelectedObject through LoadEntityInfo or ClearSelection.
        /// It is the only view state the control keeps.
        /// </summary>
        private PropertyGrid propertyGrid;
        private Button btnRefresh;
        private Button Btn_Add;
        private Button btn_del;
        private Button button1;
        private Button btn_dels;

        #endregion Fields
    }
}
