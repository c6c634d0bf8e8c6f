/*
 * Shows a folder of map tile images as a lazily loaded checkbox tree inside an AutoCAD panel, and
 * turns checkbox changes into raster images in the active drawing. The folder path in tilePath is
 * read from the saved settings on Load, or from another program's config file, and is changed with
 * the folder picker; every change of path rebuilds the tree through UpdateDir and LoadRootNode.
 * Directory nodes get a "..." placeholder child that tvInfo_BeforeExpand replaces with subfolders
 * and image files when the node is first expanded. tvInfo_AfterCheck imports an image the first
 * time its node is checked, keeps the entity id on the node, and later only toggles that entity's
 * visibility. The toolbar buttons send image manager and UI commands, or call RasterImporter for
 * layer visibility, grayscale and erasing, then redraw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using EntityTreeNodes;
using KeyedTreeNodes;

namespace TileBrowser
{
    internal class TileBrowserPanel : UserControl
    {
        /// <summary>
        /// Root folder of the tree; the resource value set in the constructor is replaced by the
        /// saved setting on Load.
        /// </summary>
        private string tilePath;
        /// <summary>
        /// Starts false, so the first Show click calls EnableOverlay.
        /// </summary>
        private bool overlayShown;
        /// <summary>
        /// Starts true in the constructor, so the first Show All click sets it to false and calls
        /// SetLayerVisibility(false).
        /// </summary>
        private bool allShown;
        private bool grayImage;

        private System.ComponentModel.IContainer components;
        private TreeView tvInfo;
        private Button btnShow;
        private Button btnRefresh;
        private Button btnShowAll;
        private Button btnHideColor;
        private Button btnDelete;
        private Button btnAdd;

        public TileBrowserPanel()
        {
            tilePath = StringResources.StringResources.GetString(16684);
            allShown = true;
            InitializeComponent();
        }

        private void TileBrowserPanel_Load(object sender, EventArgs e)
        {
            // The fallback lookup runs only while the saved setting is blank; once a value is
            // saved, later loads skip it.
            if (string.IsNullOrWhiteSpace(GIS4CAD.Settings.Default.TilePath))
            {
                // The config file is found by appending MapDownloaderPathName to the parent of the
                // plugin's calling directory.
                string strFile = Directory.GetParent(Host.PluginSettings.GetCallingDirectory()).FullName + GISSaaS.Client.Common.ClientContext.MapDownloaderPathName;
                if (File.Exists(strFile))
                {
                    try
                    {
                        // OpenExeConfiguration reads the ".config" file that belongs to that
                        // executable path; any exception here leaves the setting unchanged and
                        // loading goes on.
                        System.Configuration.Configuration oConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(strFile);
                        foreach (string strKey in oConfig.AppSettings.Settings.AllKeys)
                        {
                            if (strKey == "TilePath")
                            {
                                GIS4CAD.Settings.Default.TilePath = oConfig.AppSettings.Settings["TilePath"].Value.ToString();
                                GIS4CAD.Settings.Default.Save();
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // If no path was found, the blank value fails Directory.Exists and the tree stays
            // empty.
            tilePath = GIS4CAD.Settings.Default.TilePath;
            if (Directory.Exists(tilePath))
            {
                LoadRootNode();
            }
        }

        private void pbAdd_Click(object sender, EventArgs e)
        {
            Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog oDialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
            oDialog.IsFolderPicker = true;
            oDialog.Title = "请选择文件夹";
            if (Directory.Exists(tilePath))
            {
                oDialog.InitialDirectory = tilePath;
            }

            if (oDialog.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
            {
                // The chosen folder becomes the new root and is saved, so the next Load starts
                // from it.
                tilePath = oDialog.FileName;
                GIS4CAD.Settings.Default.TilePath = tilePath;

                GIS4CAD.Settings.Default.Save();
                UpdateDir();
            }
        }

        private void pbRefresh_Click(object sender, EventArgs e)
        {
            UpdateDir();
        }

        private void pbShow_Click(object sender, EventArgs e)
        {
            if (overlayShown)
            {
                DisableOverlay();
                overlayShown = false;
            }
            else
            {
                EnableOverlay();
                overlayShown = true;
            }
        }

        public void DisableOverlay()
        {
            // SendStringToExecute queues these LISP command strings on the active document without
            // echo, and they run in the order sent, after the current handler returns.
            Host.PluginSettings.GetActiveDocument().SendStringToExecute("(command \"_imagemanager\" \"_CLOSE\" \"*\" \"_Y\") ", true, false, false);
            Host.PluginSettings.GetActiveDocument().SendStringToExecute("(command \"__OPTIONALUI\") ", true, false, false);
        }

        public void EnableOverlay()
        {
            Host.PluginSettings.GetActiveDocument().SendStringToExecute("(command \"_imagemanager\" \"_open\" \"*\") ", true, false, false);
            Host.PluginSettings.GetActiveDocument().SendStringToExecute("(command \"_ribbon\") ", true, false, false);
        }

        private void UpdateDir()
        {
            // Clearing drops every node together with the entity ids stored on image nodes, so
            // checking an image again after a refresh imports it again.
            tvInfo.Nodes.Clear();
            if (Directory.Exists(tilePath))
            {
                LoadRootNode();
            }
        }

        private void LoadRootNode()
        {
            // The root node has no Tag and is a plain TreeNode, so tvInfo_AfterCheck ignores
            // checks on it.
            TreeNode treeNode = new TreeNode(tilePath);

            tvInfo.Nodes.Add(treeNode);
            foreach (string strDir in Directory.GetDirectories(tilePath))
            {
                KeyTreeNode dirNode = new KeyTreeNode(Path.GetFileName(strDir));
                dirNode.Tag = strDir;
                treeNode.Nodes.Add(dirNode);

                // The placeholder gives the node an expand button without reading the subfolder
                // yet; tvInfo_BeforeExpand swaps it for the real contents.
                TreeNode subNode = new TreeNode("...");
                subNode.Tag = "...";
                dirNode.Nodes.Add(subNode);
            }

            // Expand the Root directory
            treeNode.Expand();
        }

        private void tvInfo_BeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Text and Tag must both be "..." to match a placeholder; after the first expansion
            // the first child is a real node, so the disk is not read again.
            if (e.Node.FirstNode != null && e.Node.FirstNode.Text == "..." && e.Node.FirstNode.Tag.ToString() == "...")
            {
                e.Node.Nodes.Clear();
                string strDir = e.Node.Tag.ToString();
                if (Directory.Exists(strDir))
                {
                    string[] strDirs = Directory.GetDirectories(strDir);
                    foreach (string strChildDir in strDirs)
                    {
                        KeyTreeNode dirNode = new KeyTreeNode(Path.GetFileName(strChildDir));
                        dirNode.Tag = strChildDir;
                        e.Node.Nodes.Add(dirNode);

                        TreeNode subNode = new TreeNode("...");
                        subNode.Tag = "...";
                        dirNode.Nodes.Add(subNode);
                    }

                    // Image nodes are added after the subfolder nodes, so a folder lists its
                    // subdirectories first.
                    List<string> oMapFiles = GetMapFiles(strDir);
                    foreach (string strMap in oMapFiles)
                    {
                        EntityTreeNode oChildNode = new EntityTreeNode(Path.GetFileName(strMap));
                        oChildNode.Tag = strMap;
                        e.Node.Nodes.Add(oChildNode);
                    }
                }
            }
        }

        private void tvInfo_BeforeCheck(object sender, TreeViewCancelEventArgs e)
        {
        }

        private void tvInfo_AfterCheck(object sender, TreeViewEventArgs e)
        {
            if (e.Node.Checked)
            {
                if (e.Node is EntityTreeNode)
                {
                    EntityTreeNode oMapInfo = e.Node as EntityTreeNode;
                    if (oMapInfo.GetEntityId() != ObjectId.Null)
                    {
                        using (Autodesk.AutoCAD.ApplicationServices.DocumentLock dMyDl = Host.PluginSettings.GetActiveDocument().LockDocument())
                        using (Transaction pTrans = Host.PluginSettings.GetActiveDocument().TransactionManager.StartTransaction())
                        {
                            // Opening with openErased set to true lets the code reach an entity
                            // the user has erased and check IsErased instead of failing.
                            Entity oEntity = pTrans.GetObject(oMapInfo.GetEntityId(), OpenMode.ForWrite, true) as Entity;
                            if (!oEntity.IsErased)
                            {
                                oEntity.Visible = true;
                            }
                            pTrans.Commit();
                        }
                        Host.PluginSettings.GetActiveEditor().UpdateScreen();
                    }
                    else
                    {
                        // A node with no entity id yet takes its image file path from the Tag set
                        // in tvInfo_BeforeExpand.
                        string strFile = e.Node.Tag.ToString();
                        if (File.Exists(strFile))
                        {
                            List<ObjectId> oIds = RasterImport.RasterImporter.ImportImages(new string[] { strFile });
                            if (oIds != null)
                            {
                                // Only the first returned id is kept, because exactly one file is
                                // passed in.
                                oMapInfo.SetEntityId(oIds[0]);

                                CadTools.AcadHelpers.ZoomExtents();
                            }
                        }
                    }
                }

                // This check is separate from the image branch above, so it runs for any checked
                // node whose Tag is an existing directory.
                if (e.Node is KeyTreeNode && Directory.Exists(e.Node.Tag.ToString()))
                {
                    // Expanding raises tvInfo_BeforeExpand, which fills in the folder's images;
                    // without it the loop below would only find the placeholder.
                    if (e.Node.FirstNode != null && e.Node.FirstNode.Text == "...")
                    {
                        e.Node.Expand();
                    }

                    foreach (TreeNode oChild in e.Node.Nodes)
                    {
                        if (oChild is EntityTreeNode)
                        {
                            // Setting Checked raises AfterCheck for each child image, so checking
                            // a folder imports or shows its direct images, but not those in
                            // subfolders.
                            oChild.Checked = true;
                        }
                    }
                }
            }
            else
            {
                if (e.Node is EntityTreeNode)
                {
                    EntityTreeNode oMapInfo = e.Node as EntityTreeNode;
                    using (Autodesk.AutoCAD.ApplicationServices.DocumentLock dMyDl = Host.PluginSettings.GetActiveDocument().LockDocument())
                    using (Transaction pTrans = Host.PluginSettings.GetActiveDocument().TransactionManager.StartTransaction())
                    {
                        if (oMapInfo.GetEntityId() != ObjectId.Null)
                        {
                            Entity oEntity = pTrans.GetObject(oMapInfo.GetEntityId(), OpenMode.ForWrite, true) as Entity;

                            // An erased entity's id is cleared so that the next check imports the
                            // file again instead of pointing at the erased object.
                            if (oEntity.IsErased)
                            {
                                oMapInfo.SetEntityId(ObjectId.Null);
                            }
                            else
                            {
                                oEntity.Visible = false;
                            }
                            pTrans.Commit();
                        }
                    }
                    Host.PluginSettings.GetActiveEditor().UpdateScreen();
                }

                if (e.Node is KeyTreeNode && Directory.Exists(e.Node.Tag.ToString()))
                {
                    // No expansion happens here; a folder that was never expanded still holds only
                    // the placeholder, so nothing is unchecked.
                    foreach (TreeNode oChild in e.Node.Nodes)
                    {
                        if (oChild is EntityTreeNode)
                        {
                            oChild.Checked = false;
                        }
                    }
                }
            }
        }

        private List<string> GetMapFiles(string strDir)
        {
            // Only files directly in strDir are matched, and ToLower makes the test
            // case-insensitive, so "TILE.JPG" and "tile.jpg" both match.
            return Directory.GetFiles(strDir, "*").Where(file => file.ToLower().EndsWith(".png") || file.ToLower().EndsWith(".bmp")
            || file.ToLower().EndsWith(".jpg") || file.ToLower().EndsWith(".jpeg") || file.ToLower().EndsWith(".gif")).ToList();
        }

        private void pbShowAll_Click(object sender, EventArgs e)
        {
            // Each click flips the flag, then sets the button text and layer visibility from it,
            // so the label always names the next action.
            allShown = !allShown;
            btnShowAll.Text = allShown ? "隐藏全部" : "显示全部";
            RasterImport.RasterImporter.SetLayerVisibility(allShown);

            Host.PluginSettings.GetActiveEditor().UpdateScreen();
        }

        private void pbHideColor_Click(object sender, EventArgs e)
        {
            // Starts false, so the first click sets grayscale on and changes the label to offer
            // color again.
            grayImage = !grayImage;
            btnHideColor.Text = grayImage ? "彩色影像" : "灰色影像";
            RasterImport.RasterImporter.SetGrayscale(grayImage);

            Host.PluginSettings.GetActiveEditor().UpdateScreen();
        }

        private void pbDelete_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("确定删除全部瓦片吗？删除后不能恢复！", "确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                == DialogResult.OK)
            {
                // After EraseImages the tree is rebuilt, which also drops the entity ids held by
                // image nodes.
                RasterImport.RasterImporter.EraseImages();
                UpdateDir();
                Host.PluginSettings.GetActiveEditor().UpdateScreen();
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

        /// <summary>
        /// Builds the toolbar row and the checkbox tree; the BeforeExpand and AfterCheck handlers
        /// wired here carry the lazy loading and image import.
        /// </summary>
        private void InitializeComponent()
        {
            this.tvInfo = new TreeView();
            this.btnShow = new Button();
            this.btnRefresh = new Button();
            this.btnShowAll = new Button();
            this.btnHideColor = new Button();
            this.btnDelete = new Button();
            this.btnAdd = new Button();
            this.SuspendLayout();
            // 
            // tvInfo
            // 
            this.tvInfo.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tvInfo.CheckBoxes = true;
            this.tvInfo.Location = new System.Drawing.Point(0, 55);
            this.tvInfo.Name = StringResources.StringResources.GetString(17040);
            this.tvInfo.Size = new System.Drawing.Size(546, 791);
            this.tvInfo.TabIndex = 0;
            this.tvInfo.BeforeCheck += new TreeViewCancelEventHandler(this.tvInfo_BeforeCheck);
            this.tvInfo.AfterCheck += new TreeViewEventHandler(this.tvInfo_AfterCheck);
            this.tvInfo.BeforeExpand += new TreeViewCancelEventHandler(this.tvInfo_BeforeExpand);
            // 
            // btnShow
            // 
            this.btnShow.Location = new System.Drawing.Point(70, 4);
            this.btnShow.Name = StringResources.StringResources.GetString(17060);
            this.btnShow.Size = new System.Drawing.Size(66, 45);
            this.btnShow.TabIndex = 1;
            this.btnShow.Text = StringResources.StringResources.GetString(17088);
            this.btnShow.UseVisualStyleBackColor = true;
            this.btnShow.Click += new EventHandler(this.pbShow_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(137, 4);
            this.btnRefresh.Name = StringResources.StringResources.GetString(17096);
            this.btnRefresh.Size = new System.Drawing.Size(66, 45);
            this.btnRefresh.TabIndex = 2;
            this.btnRefresh.Text = StringResources.StringResources.GetString(17120);
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new EventHandler(this.pbRefresh_Click);
            // 
            // btnShowAll
            // 
            this.btnShowAll.Location = new System.Drawing.Point(204, 4);
            this.btnShowAll.Name = StringResources.StringResources.GetString(17128);
            this.btnShowAll.Size = new System.Drawing.Size(66, 45);
            this.btnShowAll.TabIndex = 3;
            this.btnShowAll.Text = StringResources.StringResources.GetString(17158);
            this.btnShowAll.UseVisualStyleBackColor = true;
            this.btnShowAll.Click += new EventHandler(this.pbShowAll_Click);
            // 
            // btnHideColor
            // 
            this.btnHideColor.Location = new System.Drawing.Point(271, 4);
            this.btnHideColor.Name = StringResources.StringResources.GetString(17166);
            this.btnHideColor.Size = new System.Drawing.Size(66, 45);
            this.btnHideColor.TabIndex = 4;
            this.btnHideColor.Text = StringResources.StringResources.GetString(17188);
            this.btnHideColor.UseVisualStyleBackColor = true;
            this.btnHideColor.Click += new EventHandler(this.pbHideColor_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(339, 4);
            this.btnDelete.Name = StringResources.StringResources.GetString(17196);
            this.btnDelete.Size = new System.Drawing.Size(66, 45);
            this.btnDelete.TabIndex = 5;
            this.btnDelete.Text = StringResources.StringResources.GetString(17218);
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new EventHandler(this.pbDelete_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.Location = new System.Drawing.Point(3, 4);
            this.btnAdd.Name = StringResources.StringResources.GetString(17226);
            this.btnAdd.Size = new System.Drawing.Size(66, 45);
            this.btnAdd.TabIndex = 1;
            this.btnAdd.Text = StringResources.StringResources.GetString(17256);
            this.btnAdd.UseVisualStyleBackColor = true;
            this.btnAdd.Click += new EventHandler(this.pbAdd_Click);
            // 
            // TileBrowserPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(12F, 24F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnHideColor);
            this.Controls.Add(this.btnShowAll);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.btnAdd);
            this.Controls.Add(this.btnShow);
            this.Controls.Add(this.tvInfo);
            this.Name = StringResources.StringResources.GetString(17264);
            this.Size = new System.Drawing.Size(546, 846);
            this.Load += new EventHandler(this.TileBrowserPanel_Load);
            this.ResumeLayout(false);
        }
    }
}
