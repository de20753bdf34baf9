/*
 * Places a display in world space from four corner points. SetCorners derives a unit X axis along
 * the top edge, a unit normal, a Y axis across the plane, the width, the height and the centre.
 * The constructor loads corners from a file if there is one, and Calibrate writes them back as
 * four invariant-culture "X Y Z" lines. ShowCalibrationDialog clears the corners and lets the
 * dialog fill them in place, then calibrates on OK or restores the old array on cancel.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace BraneVio.Space
{
    /// <summary>
    /// A screen placed in the tracked space by its four corners. Its calibration is kept in a file named
    /// after the display beside the program, so a later start finds it calibrated.
    /// </summary>
    public class DisplayPlane : StaticSubject
    {
        /// <summary>
        /// The corners in world coordinates: top-left, top-right, bottom-left, bottom-right.
        /// </summary>
        public Vector3[] corners = new Vector3[4];

        private Screen screen;
        /// <summary>
        /// Set only in SetCorners and never reset, so a cancelled recalibration keeps the earlier
        /// calibration.
        /// </summary>
        private bool iscalibrated = false;
        private bool iscalibrating = false;
        private Vector3 xaxis, yaxis;
        private double width = 0, height = 0;

        public DisplayPlane(string name, Screen screen) : base(name)
        {
            this.screen = screen;
            // Without a file, the display starts uncalibrated, with zero corners, axes and size.
            if (!File.Exists(CalibrationFile)) return;
            string[] lines = File.ReadAllLines(CalibrationFile);
            Vector3[] kept = new Vector3[4];
            // Reads the lines in the order Calibrate writes them; a file with fewer than four
            // lines throws IndexOutOfRangeException.
            for (int i = 0; i < 4; i++) kept[i] = ViconSkeletonDefinition.ParseVector(lines[i]);
            SetCorners(kept);
        }

        private string CalibrationFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(DisplayPlane).Assembly.Location), Name + ".calibration"); }
        }

        #region Properties

        [System.ComponentModel.Description("The screen shown on the display.")]
        public Screen Screen { get { return screen; } }

        [System.ComponentModel.Description("The centre of the display in world coordinates.")]
        public Vector3 Center { get { return Point; } }

        [System.ComponentModel.Description("The width of the display in millimetres.")]
        public double Width { get { return width; } }

        [System.ComponentModel.Description("The height of the display in millimetres.")]
        public double Height { get { return height; } }

        [System.ComponentModel.Description("Returns true if the corners of the display are known.")]
        public bool IsCalibrated { get { return iscalibrated; } }

        [System.ComponentModel.Description("Returns true while the calibration dialog is open.")]
        public bool IsCalibrating { get { return iscalibrating; } }

        internal Vector3 XAxis { get { return xaxis; } }
        internal Vector3 YAxis { get { return yaxis; } }

        #endregion

        /// <summary>
        /// Shows the calibration dialog. Returns true when the display was calibrated, false when cancelled.
        /// </summary>
        public bool ShowCalibrationDialog()
        {
            Vector3[] old = (Vector3[])corners.Clone();
            // The dialog writes into this fresh array through the public field, so on cancel the
            // saved copy can be put back untouched.
            corners = new Vector3[4];
            iscalibrating = true;
            using (DisplayCalibrationDialog dlg = new DisplayCalibrationDialog(this))
            {
                bool ok = dlg.ShowDialog() == DialogResult.OK;
                iscalibrating = false;
                if (ok) Calibrate(corners);
                else corners = old;
                return ok;
            }
        }

        /// <summary>
        /// Sets the corners and keeps them for later starts.
        /// </summary>
        internal void Calibrate(Vector3[] newcorners)
        {
            SetCorners(newcorners);
            string[] lines = new string[4];
            for (int i = 0; i < 4; i++) lines[i] = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", corners[i].X, corners[i].Y, corners[i].Z);
            File.WriteAllLines(CalibrationFile, lines);
        }

        private void SetCorners(Vector3[] newcorners)
        {
            corners = (Vector3[])newcorners.Clone();
            // Example: corners (0,0,0), (500,0,0), (0,-300,0), (500,-300,0) give xaxis (500,0,0),
            // so width is 500 and the unit axis is (1,0,0).
            xaxis = corners[1] - corners[0];
            width = xaxis.Magnitude;
            // Normalised only after width is taken; coincident top corners give zero length and a
            // NaN axis.
            xaxis.Normalize();
            Vector3 down = corners[2] - corners[0];
            // In the example, (0,-300,0) × (1,0,0) = (0,0,300), which normalises to the normal
            // (0,0,1).
            Vector3 normal = down.CrossProduct(xaxis);
            normal.Normalize();
            Normal = normal;
            // In the example, (1,0,0) × (0,0,1) = (0,-1,0), so Y runs from the top edge down, as
            // screen pixels do, and height = down · yaxis = 300, measured square to the top edge.
            yaxis = xaxis.CrossProduct(normal);
            height = down.DotProduct(yaxis);
            // The bottom-right corner is used only here; in the example the mean is (250,-150,0).
            Point = (corners[0] + corners[1] + corners[2] + corners[3]) / 4.0;
            iscalibrated = true;
        }
    }
}
