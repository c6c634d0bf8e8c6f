/*
 * Exposes COM-visible methods that an external caller can invoke to drive the AutoCAD drawing. A
 * test method shows a message box, zooms to extents and returns a sum. DrawPolygon turns a flat
 * coordinate array into a closed polyline in model space. ViewSync parses a comma-separated window
 * and zooms the active editor to it, at most about once per 50 ms. A static timestamp shared by
 * all instances enforces that limit.
 */
using System;
using System.Runtime.InteropServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

namespace GIS4CAD
{
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CustomWebView2HostObject
    {
        /// <summary>
        /// Shared by every instance; DateTime.MinValue marks "never synced", so the first ViewSync
        /// call always passes the throttle.
        /// </summary>
        private static DateTime lastViewSync;

        public string TestCalcAddByCsharpMethod(int num1, int num2, string message)
        {
            System.Windows.Forms.MessageBox.Show($"TestCalcAddByCsharpMethod {num1}, {num2} {message}", "TestCalcAddByCsharpMethod", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);

            CadTools.AcadHelpers.ZoomExtents();
            // For example, 2 and 3 return "TestCalcAddByCsharpMethod 5".
            return "TestCalcAddByCsharpMethod " + (num1 + num2);
        }
        /// <summary>
        /// positions is a flat run of x,y,z triples whose length should be a multiple of three, and
        /// each element must box a double or the cast throws.
        /// </summary>
        public object DrawPolygon(object[] positions)
        {
            Polyline polyline = new Polyline();
            int vertexIndex = 0;
            for (int i = 0; i < positions.Length; i += 3)
            {
                double x = (double)positions[i];
                double y = (double)positions[i + 1];
                double z = (double)positions[i + 2];
                // Only x and y go into the 2D polyline; vertices keep input order and zero bulge
                // and width.
                polyline.AddVertexAt(vertexIndex++, new Point2d(x, y), 0.0, 0.0, 0.0);
            }
            polyline.Closed = true;
            CadUtilities.CadToolkit.AddToModelSpace(polyline);
            Host.PluginSettings.GetActiveEditor().UpdateScreen();
            // Hands the input array back unchanged.
            return positions;
        }
        public void ViewSync(object viewInfo)
        {
            // Calls arriving within 50 ms of the last accepted one are dropped: accepted at t=0, a
            // call at t=30 ms returns, one at t=60 ms runs and resets the timestamp.
            if (lastViewSync == DateTime.MinValue)
            {
                lastViewSync = DateTime.Now;
            }
            else
            {
                if (DateTime.Now.Subtract(lastViewSync).TotalMilliseconds < 50.0)
                {
                    return;
                }
                lastViewSync = DateTime.Now;
            }
            // Expects four numbers: x,y of one window corner, then x,y of the opposite corner.
            string[] array = viewInfo.ToString().Split(new char[]
            {
                ','
            });
            double num;
            // Only the first field is checked, so a non-numeric first field exits before IsReady
            // is touched.
            if (array.Length == 0 || !double.TryParse(array[0], out num))
            {
                return;
            }
            // IsReady stays false through the zoom and a 100 ms pause, then is set back to true.
            Host.PluginSettings.IsReady = false;
            ZoomCommands.ZoomCommands2.ZoomToWindow(Host.PluginSettings.GetActiveEditor(), new Point3d(double.Parse(array[0]), double.Parse(array[1]), 0.0), new Point3d(double.Parse(array[2]), double.Parse(array[3]), 0.0));
            System.Threading.Thread.Sleep(100);
            Host.PluginSettings.IsReady = true;
        }
    }
}
