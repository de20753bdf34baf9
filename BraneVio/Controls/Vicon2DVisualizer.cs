/*
 * A Windows Forms control that draws a flat orthographic projection of 3D data over a grid in
 * world units: the markers and sticks of tracked subjects, the outlines of display planes, and
 * loose points and vectors. Every 3D position goes through GetPoint2D, which keeps two of its
 * three coordinates for the current view, and then through ViewToControl, which flips, scales,
 * pans and centres it into pixels. Painting runs when ViconManager.DataUpdated fires and after
 * each pan, zoom or view change, and draws in the order grid, subjects, displays, points, vectors,
 * so later layers cover earlier ones. Left-dragging sets the pan offset; the zoom comes from
 * context menu items whose Tag holds the factor, either clicked or stepped through with the mouse
 * wheel.
 */
using BraneVio.Space;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace BraneVio.Controls
{
    public class Vicon2DVisualizer : UserControl
    {
        #region Data structures

        /// <summary>
        /// Each value names the two world axes that are shown; the View2D setter and GetPoint2D
        /// both switch on it and must agree.
        /// </summary>
        public enum View2DAxes
        {
            OrthoXZ, OrthoXY, OrthoYZ
        }

        /// <summary>
        /// Equality looks only at Subject, so the list's Contains and Remove treat two entries for
        /// the same subject as equal whatever their colours.
        /// </summary>
        public class TrackedSubjectEntry
        {
            public Color Color = Color.Red;
            public TrackedSubject Subject = null;
            public TrackedSubjectEntry(TrackedSubject subject, Color color)
            {
                Color = color;
                Subject = subject;
            }
            public override bool Equals(object obj)
            {
                return (obj is TrackedSubjectEntry) && ((TrackedSubjectEntry)obj).Subject.Equals(this.Subject);
            }
        }

        /// <summary>
        /// Like TrackedSubjectEntry, equality looks only at Display and ignores the colour.
        /// </summary>
        public class DisplayPlaneEntry
        {
            public Color Color = Color.Red;
            public DisplayPlane Display = null;
            public DisplayPlaneEntry(DisplayPlane display, Color color)
            {
                Color = color;
                Display = display;
            }
            public override bool Equals(object obj)
            {
                return (obj is DisplayPlaneEntry) && ((DisplayPlaneEntry)obj).Display.Equals(this.Display);
            }
        }

        /// <summary>
        /// Has no Equals override, so lists compare these by reference: AddPoint rejects only the
        /// same instance, and RemovePoint needs that same instance.
        /// </summary>
        public class PointEntry
        {
            public Color Color = Color.Red;
            public Vector3 Point = default(Vector3);
            public PointEntry(Vector3 point, Color color)
            {
                Color = color;
                Point = point;
            }
        }

        /// <summary>
        /// Compared by reference, as PointEntry is, so RemoveVector needs the instance that was
        /// added.
        /// </summary>
        public class VectorEntry
        {
            public Color Color = Color.Red;
            public Vector3 Start = default(Vector3);
            public Vector3 Vector = default(Vector3);
            public VectorEntry(Vector3 start, Vector3 vector, Color color)
            {
                Color = color;
                Start = start;
                Vector = vector;
            }
        }

        #endregion
        
        #region Members

        /// <summary>
        /// XY matches the field defaults below (labels, colours, flips) and the check mark set in
        /// InitializeComponent on miOrthoXY.
        /// </summary>
        private View2DAxes view = View2DAxes.OrthoXY;

        /// <summary>
        /// Pan in pixels, added after scaling, relative to the control centre; miCenter_Click
        /// resets it to zero.
        /// </summary>
        private PointF offset = new PointF(0,0);
        /// <summary>
        /// scale is the user zoom parsed from a menu Tag, and basescale is fixed; their product is
        /// pixels per world unit, so at scale 1 a distance of 1000 world units spans 100 pixels.
        /// </summary>
        private float scale = 1.0f, basescale = 0.1f;

        /// <summary>
        /// Spacing of the major grid lines, in world units.
        /// </summary>
        private float gridlineinterval = 1000.0f;
        
        /// <summary>
        /// Minor spacing is gridlineinterval / gridlinesubdivs, for example 1000 / 10 = 100 world
        /// units.
        /// </summary>
        private int gridlinesubdivs = 10;
        private string xlabel = "X", ylabel = "Y";
        private Color xcolor = Color.Red, ycolor = Color.Blue;
        /// <summary>
        /// Signs applied in both ViewToControl and ControlToView; xflip -1 mirrors world X
        /// horizontally, and yflip -1 makes the world's second axis point up on screen.
        /// </summary>
        private float xflip = -1.0f, yflip = 1.0f;

        private List<TrackedSubjectEntry> lSubjects = new List<TrackedSubjectEntry>();
        private List<DisplayPlaneEntry> lDisplays = new List<DisplayPlaneEntry>();
        private List<PointEntry> lPoints = new List<PointEntry>();
        private List<VectorEntry> lVectors = new List<VectorEntry>();

        /// <summary>
        /// Drag state: the press position and the offset at press time are stored, so each move
        /// computes the offset from the whole drag rather than adding step by step.
        /// </summary>
        private bool isdragging = false;
        private System.Drawing.Point mousedown = new Point();
        private PointF origoffset = new PointF();

        #endregion


        #region Initialization

        /// <summary>
        /// Double buffering avoids flicker on frequent repaints; the handler on the static
        /// ViconManager event keeps this control referenced until Dispose removes it.
        /// </summary>
        public Vicon2DVisualizer() : base()
        {
            InitializeComponent();
            this.DoubleBuffered = true;
            this.MouseWheel += new MouseEventHandler(ViconSubjectView2D_MouseWheel);
            ViconManager.DataUpdated += new EventHandler(manager_DataUpdated);
        }

        #endregion


        #region Properties

        /// <summary>
        /// The setter also sets axis labels, axis colours and flips, but neither repaints nor
        /// updates the menu check marks; miOrthoXY_Click does both after setting it.
        /// </summary>
        [Description("Gets or sets the 2D view.")]
        public View2DAxes View2D
        {
            get { return view; }
            set
            {
                view = value;
                switch (view)
                {
                    case View2DAxes.OrthoXY:
                        xlabel = "X"; xcolor = Color.Red;
                        ylabel = "Y"; ycolor = Color.Blue;
                        xflip = -1.0f; yflip = 1.0f;
                        break;
                    case View2DAxes.OrthoXZ:
                        xlabel = "X"; xcolor = Color.Red;
                        ylabel = "Z"; ycolor = Color.LimeGreen;
                        xflip = -1.0f; yflip = -1.0f;
                        break;
                    case View2DAxes.OrthoYZ:
                        xlabel = "Y"; xcolor = Color.Blue;
                        ylabel = "Z"; ycolor = Color.LimeGreen;
                        xflip = -1.0f; yflip = -1.0f;
                        break;
                }
            }
        }

        /// <summary>
        /// Does not repaint; the new spacing shows on the next paint.
        /// </summary>
        [Description("Gets or sets the frequency of major gridlines.")]
        public float GridInterval
        {
            get { return gridlineinterval; }
            set { gridlineinterval = value; }
        }

        /// <summary>
        /// Does not repaint; DrawGrid divides the interval by this value.
        /// </summary>
        [Description("Gets or sets the number of subdivisions between major gridlines.")]
        public int GridSubdivisions
        {
            get { return gridlinesubdivs; }
            set { gridlinesubdivs = value; }
        }

        /// <summary>
        /// Stored directly in the View submenu item's Enabled state.
        /// </summary>
        [Description("Gets or sets whether the user can change the 2D view from the context menu.")]
        public bool AllowViewSelect
        {
            get { return miView.Enabled; }
            set { miView.Enabled = value; }
        }

        /// <summary>
        /// Stored directly in the Zoom submenu item's Enabled state; the mouse wheel still changes
        /// zoom when this is false.
        /// </summary>
        [Description("Gets or sets whether the user can change the zoom from the context menu.")]
        public bool AllowZoomSelect
        {
            get { return miZoom.Enabled; }
            set { miZoom.Enabled = value; }
        }

        #endregion


        #region Methods

        /// <summary>
        /// If the subject is already listed, the call does nothing, so the existing entry keeps its
        /// original colour.
        /// </summary>
        public void AddSubject(TrackedSubject subject, Color col)
        {
            TrackedSubjectEntry ve = new TrackedSubjectEntry(subject, col);
            if (!lSubjects.Contains(ve)) lSubjects.Add(ve);
        }
        /// <summary>
        /// The probe entry's colour does not matter, because Equals compares subjects only.
        /// </summary>
        public void RemoveSubject(TrackedSubject subject)
        {
            TrackedSubjectEntry ve = new TrackedSubjectEntry(subject, Color.Black);
            lSubjects.Remove(ve);
        }
        public void ClearSubjects() { lSubjects.Clear(); }

        /// <summary>
        /// A display already listed keeps its original colour.
        /// </summary>
        public void AddDisplay(DisplayPlane display, Color col)
        {
            DisplayPlaneEntry dpe = new DisplayPlaneEntry(display, col);
            if (!lDisplays.Contains(dpe)) lDisplays.Add(dpe);
        }
        public void RemoveDisplay(DisplayPlane display)
        {
            DisplayPlaneEntry dpe = new DisplayPlaneEntry(display, Color.Transparent);
            lDisplays.Remove(dpe);
        }
        public void ClearDisplays() { lDisplays.Clear(); }

        public void AddPoint(PointEntry pe)
        {
            if (!lPoints.Contains(pe)) lPoints.Add(pe);
        }
        public void RemovePoint(PointEntry pe) { lPoints.Remove(pe); }
        public void ClearPoints() { lPoints.Clear(); }

        public void AddVector(VectorEntry ve)
        {
            if (!lVectors.Contains(ve)) lVectors.Add(ve);
        }
        public void RemoveVector(VectorEntry ve) { lVectors.Remove(ve); }
        public void ClearVectors() { lVectors.Clear(); }

        #endregion


        #region Base methods

        /// <summary>
        /// Maps the two opposite control corners back to world space; Min and Abs are needed
        /// because a flip reverses order, so in the XY view, with xflip -1, control x = 0 maps to
        /// the largest world X.
        /// </summary>
        internal RectangleF GetViewBounds()
        {
            PointF p1 = ControlToView(new PointF(0, 0));
            PointF p2 = ControlToView(new PointF(Width, Height));
            return new RectangleF(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y),
                Math.Abs(p1.X - p2.X), Math.Abs(p2.Y - p1.Y));
        }

        /// <summary>
        /// Example: Width 244, offset 0, scale 1, xflip -1: world X 500 maps to -1 * 500 * 0.1 + 0
        /// + 122 = 72 pixels. Width / 2 is integer division, as it is in ControlToView, so the two
        /// stay exact inverses.
        /// </summary>
        internal PointF ViewToControl(PointF viewpt)
        {
            return new PointF(xflip * viewpt.X * (scale * basescale) + offset.X + this.Width/2,
                yflip * viewpt.Y * (scale * basescale) + offset.Y + this.Height / 2);
        }

        /// <summary>
        /// Inverse of ViewToControl and must be kept in step with it: control x 72 gives (72 - 0 -
        /// 122) / 0.1 = -500, times xflip -1 = 500.
        /// </summary>
        internal PointF ControlToView(PointF controlpt)
        {
            return new PointF(xflip * ((controlpt.X - offset.X - this.Width / 2) /  (scale * basescale)),
                yflip * ((controlpt.Y - offset.Y - this.Height/2) / (scale * basescale)));
        }

        /// <summary>
        /// Drops the unused coordinate and narrows to float; any other enum value maps to the
        /// origin.
        /// </summary>
        internal PointF GetPoint2D(Vector3 p)
        {
            switch (view)
            {
                case View2DAxes.OrthoXZ:
                    return new PointF((float)p.X, (float)p.Z);
                case View2DAxes.OrthoXY:
                    return new PointF((float)p.X, (float)p.Y);
                case View2DAxes.OrthoYZ:
                    return new PointF((float)p.Y, (float)p.Z);
                default:
                    return new PointF();
            }
        }

        internal PointF VectorToControl(Vector3 v)
        {
            return ViewToControl(GetPoint2D(v));
        }

        /// <summary>
        /// Draws the text four times in the border colour, moved diagonally by width pixels, then
        /// once in the fill colour on top, which gives an outlined label that stays readable over
        /// grid lines.
        /// </summary>
        private void StrokeText(Graphics g, string text, Font font, Color textcol, Color bordercol,
            PointF loc, float width)
        {
            SolidBrush border = new SolidBrush(bordercol), fill = new SolidBrush(textcol);
            g.DrawString(text, font, border,
                new PointF(loc.X + width, loc.Y + width));
            g.DrawString(text, font, border,
                new PointF(loc.X + width, loc.Y - width));
            g.DrawString(text, font, border,
                new PointF(loc.X - width, loc.Y - width));
            g.DrawString(text, font, border,
                new PointF(loc.X - width, loc.Y + width));
            g.DrawString(text, font, fill, loc);
            border.Dispose();
            fill.Dispose();
        }

        /// <summary>
        /// Grid limits are snapped down to a multiple of the minor spacing and widened by one
        /// spacing on each side, so lines cover the partly visible edges; with Left -1220 and
        /// spacing 100 the start is floor(-12.2) * 100 - 100 = -1400.
        /// </summary>
        private void DrawGrid(Graphics g)
        {
            RectangleF bounds = GetViewBounds();
            float subdivspacing = gridlineinterval / gridlinesubdivs;
            float xstart = (float)Math.Floor(bounds.Left / subdivspacing) * subdivspacing - 1 * subdivspacing;
            float xend = (float)Math.Floor(bounds.Right / subdivspacing) * subdivspacing + 1* subdivspacing;
            float ystart = (float)Math.Floor(bounds.Top / subdivspacing) * subdivspacing - 1 * subdivspacing;
            float yend = (float)Math.Floor(bounds.Bottom / subdivspacing) * subdivspacing + 1 * subdivspacing;

            Color col;
            for (float x = xstart; x < xend; x+=subdivspacing)
            {
                // A line is major when x is an exact multiple of gridlineinterval; either kind
                // gets a transparent pen when its spacing is 2 pixels or less, for example minor
                // spacing 100 at scale 0.1 gives 1 pixel and is hidden, while major spacing gives
                // 10 pixels and stays.
                if (Math.IEEERemainder(x, gridlineinterval) == 0)
                {
                    if (gridlineinterval * scale * basescale > 2) col = SystemColors.ControlDarkDark;
                    else col = Color.Transparent;
                }
                else
                {
                    if (subdivspacing * scale * basescale > 2) col = SystemColors.ControlDark;
                    else col = Color.Transparent;
                }


                using (Pen p = new Pen(col)) g.DrawLine(p, ViewToControl(new PointF(x, ystart)), ViewToControl(new PointF(x, yend)));
            }

            for (float y = ystart; y < yend; y+=subdivspacing)
            {
                if (Math.IEEERemainder(y, gridlineinterval) == 0)
                {
                    if (gridlineinterval * scale * basescale > 2) col = SystemColors.ControlDarkDark;
                    else col = Color.Transparent;
                }
                else
                {
                    if (subdivspacing * scale * basescale > 2) col = SystemColors.ControlDark;
                    else col = Color.Transparent;
                }

                using (Pen p = new Pen(col)) g.DrawLine(p, ViewToControl(new PointF(xstart, y)), ViewToControl(new PointF(xend, y)));
            }

            // The world-zero axes are drawn after the grid so they sit on top, each in its axis
            // colour.
            using (Pen p = new Pen(ycolor)) g.DrawLine(p, ViewToControl(new PointF(0, ystart)), ViewToControl(new PointF(0, yend)));
            using (Pen p = new Pen(xcolor)) g.DrawLine(p, ViewToControl(new PointF(xstart, 0)), ViewToControl(new PointF(xend, 0)));

            Font bold = new Font(Font, FontStyle.Bold);
            // The second-axis label goes where that axis meets bounds.Bottom; subtracting yflip
            // times the font height moves it inward from the edge in both flip states (up when
            // yflip is 1, down when -1).
            PointF lbl = ViewToControl(new PointF(0, bounds.Bottom));
            lbl.X -= g.MeasureString(ylabel, bold).Width / 2;
            lbl.Y -= Font.Height/2 + (yflip * Font.Height);

            StrokeText(g, ylabel, bold, ycolor, SystemColors.Control, lbl, 1);

            // bounds.Right is the largest world value, which with xflip -1 lands at the control's
            // left edge; the text is drawn from there, so it extends into the view.
            lbl = ViewToControl(new PointF(bounds.Right, 0));
            lbl.Y -= Font.Height/2;
            StrokeText(g, xlabel, bold, xcolor, SystemColors.Control, lbl, 1);
            bold.Dispose();
        }

        /// <summary>
        /// Subjects whose IsVisible is false are skipped; markers are 4-pixel dots, and sticks,
        /// drawn only when ViconSubject.IsBound, join element 0 to element 1 of each marker pair.
        /// </summary>
        private void DrawSubjects(Graphics g)
        {
            Color subject_col;
            PointF pt;

            foreach (TrackedSubjectEntry e in lSubjects)
            {
                if (!e.Subject.IsVisible) continue;

                subject_col = e.Color;

                foreach (ViconMarker m in e.Subject.Markers)
                {
                    pt = VectorToControl(m.Location);

                    using (SolidBrush b = new SolidBrush(subject_col)) g.FillEllipse(b,
                        new RectangleF(pt.X - 2, pt.Y - 2, 4, 4));
                }

                if (e.Subject.ViconSubject.IsBound)
                {
                    foreach (ViconMarker[] stick in e.Subject.ViconSubject.Sticks)
                    {
                        using (Pen p = new Pen(subject_col,1)) g.DrawLine(p, VectorToControl(stick[0].Location), VectorToControl(stick[1].Location));
                    }
                }
            }
        }

        /// <summary>
        /// Three cases: calibrated and not calibrating draws the outline; calibrating draws only
        /// the captured corners; otherwise nothing.
        /// </summary>
        private void DrawDisplays(Graphics g)
        {
            Color display_col;
            PointF pt, viewpt;

            foreach (DisplayPlaneEntry e in lDisplays)
            {
                display_col = e.Color;

                if (!e.Display.IsCalibrating && e.Display.IsCalibrated)
                {
                    for (int i=0; i<4; i++)
                    {
                        pt = VectorToControl(e.Display.corners[i]);

                        using (SolidBrush b = new SolidBrush(display_col)) g.FillEllipse(b,
                            new RectangleF(pt.X - 2, pt.Y - 2, 4, 4));
                    }

                    // Edges 0-1, 0-2, 2-3 and 1-3 form the ring 0,1,3,2, so corners 0 and 3 are
                    // diagonal and are never joined.
                    using (Pen p = new Pen(display_col, 1)) g.DrawLine(p, VectorToControl(e.Display.corners[0]),
                        VectorToControl(e.Display.corners[1]));
                    using (Pen p = new Pen(display_col, 1)) g.DrawLine(p, VectorToControl(e.Display.corners[0]),
                        VectorToControl(e.Display.corners[2]));
                    using (Pen p = new Pen(display_col, 1)) g.DrawLine(p, VectorToControl(e.Display.corners[2]),
                        VectorToControl(e.Display.corners[3]));
                    using (Pen p = new Pen(display_col, 1)) g.DrawLine(p, VectorToControl(e.Display.corners[1]),
                        VectorToControl(e.Display.corners[3]));

                    // The centre gets a small circle and a line along Normal multiplied by Width /
                    // 10.
                    pt = VectorToControl(e.Display.Center);
                    using (Pen p = new Pen(display_col, 1)) g.DrawEllipse(p, new RectangleF(pt.X-2, pt.Y-2, 4, 4));
                    using (Pen p = new Pen(display_col, 1)) g.DrawLine(p, pt,VectorToControl(e.Display.Center + e.Display.Normal*e.Display.Width/10.0));
                    
                }
                else if (e.Display.IsCalibrating)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // A corner with zero magnitude is skipped, which also hides a corner
                        // captured exactly at the world origin.
                        if (e.Display.corners[i].Magnitude == 0) continue;

                        pt = GetPoint2D(e.Display.corners[i]);
                        viewpt = ViewToControl(pt);

                        // Captured corners are drawn larger (6-pixel dot inside a 10-pixel ring)
                        // so they stand out from the calibrated markers.
                        using (SolidBrush b = new SolidBrush(display_col)) g.FillEllipse(b,
                            new RectangleF(viewpt.X - 3f, viewpt.Y - 3f, 6, 6));
                        using (Pen p = new Pen(display_col, 1)) g.DrawEllipse(p,
                            new RectangleF(viewpt.X - 5f, viewpt.Y - 5f, 10, 10));
                    }
                }
            }
        }

        /// <summary>
        /// Each point is a filled 4-pixel dot in its entry's colour.
        /// </summary>
        private void DrawPoints(Graphics g)
        {
            PointF p;
            foreach (PointEntry pe in lPoints)
            {
                p = VectorToControl(pe.Point);
                using (SolidBrush b = new SolidBrush(pe.Color)) g.FillEllipse(b, new RectangleF(
                        p.X - 2, p.Y - 2, 4, 4));
            }
        }
        /// <summary>
        /// Each vector is a line from Start to Start + Vector, drawn without an arrowhead.
        /// </summary>
        private void DrawVectors(Graphics g)
        {
            PointF p1, p2;
            
            foreach (VectorEntry ve in lVectors)
            {
                p1 = VectorToControl(ve.Start);
                p2 = VectorToControl(ve.Start + ve.Vector);
                using (Pen p = new Pen(ve.Color, 1)) g.DrawLine(p, p1, p2);
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The scene layers are skipped when the host executable path ends with "devenv.exe", so
        /// only the border is drawn in that process.
        /// </summary>
        private void ViconSubjectView2D_Paint(object sender, PaintEventArgs e)
        {

            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            if (!System.Windows.Forms.Application.ExecutablePath.EndsWith("devenv.exe"))
            {
                DrawGrid(g);
                DrawSubjects(g);
                DrawDisplays(g);
                DrawPoints(g);
                DrawVectors(g);
            }

            // Smoothing is turned off before the border so the one-pixel rectangle lands on whole
            // pixels.
            g.SmoothingMode = SmoothingMode.Default;
            g.DrawRectangle(Pens.Black, 0, 0, Width - 1, Height - 1);
        }

        private void manager_ChannelUpdated(object sender, EventArgs e) { }
        /// <summary>
        /// Only requests a repaint; all drawing happens in the Paint handler.
        /// </summary>
        private void manager_DataUpdated(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Shared by all nine zoom items: exactly the clicked one ends up checked, and its Tag is
        /// parsed with the invariant culture so "0.25" reads the same in any locale.
        /// </summary>
        private void miZoom100_Click(object sender, EventArgs e)
        {
            foreach (ToolStripMenuItem mi in miZoom.DropDownItems)
            {
                mi.Checked = (mi == sender);
            }
            scale = float.Parse(((ToolStripMenuItem)sender).Tag.ToString(), CultureInfo.InvariantCulture);
            Invalidate();
        }

        /// <summary>
        /// Example: pressed at (100,100) with offset (10,0), moving to (130,90) gives offset
        /// (40,-10).
        /// </summary>
        private void ViconSubjectView2D_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left && isdragging)
            {
                offset = new PointF(origoffset.X + (e.X - mousedown.X), origoffset.Y + (e.Y - mousedown.Y));
                Invalidate();
            }
        }

        /// <summary>
        /// Only the left button starts a drag; the right button opens the context menu.
        /// </summary>
        private void ViconSubjectView2D_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                isdragging = true;
                mousedown = e.Location;
                origoffset = offset;
            }
        }

        private void ViconSubjectView2D_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                isdragging = false;
            }
        }
        /// <summary>
        /// Resets the pan only; the zoom and the view stay as they are.
        /// </summary>
        private void miCenter_Click(object sender, EventArgs e)
        {
            offset = new PointF(0, 0);
            Invalidate();
        }
        /// <summary>
        /// Shared by all three view items; the check marks are set from View2D afterwards so
        /// exactly one matches the current view.
        /// </summary>
        private void miOrthoXY_Click(object sender, EventArgs e)
        {
            if (sender == miOrthoXY) View2D = View2DAxes.OrthoXY;
            else if (sender == miOrthoXZ) View2D = View2DAxes.OrthoXZ;
            else if (sender == miOrthoYZ) View2D = View2DAxes.OrthoYZ;

            miOrthoXY.Checked = (View2D == View2DAxes.OrthoXY);
            miOrthoXZ.Checked = (View2D == View2DAxes.OrthoXZ);
            miOrthoYZ.Checked = (View2D == View2DAxes.OrthoYZ);

            Invalidate();
        }

        /// <summary>
        /// Takes the index of the last checked zoom item (0 if none), steps one item down for a
        /// negative delta and one up for a positive delta, stopping at the ends; this relies on the
        /// Zoom items being in ascending order and all being ToolStripMenuItem.
        /// </summary>
        private void ViconSubjectView2D_MouseWheel(object sender, MouseEventArgs e)
        {
            int idx = 0;
            foreach (ToolStripMenuItem ts in miZoom.DropDownItems)
            {
                if (ts.Checked) idx = miZoom.DropDownItems.IndexOf(ts);
            }
            if (e.Delta < 0 && idx > 0)
            {
                ((ToolStripMenuItem)miZoom.DropDownItems[idx]).Checked = false;
                ((ToolStripMenuItem)miZoom.DropDownItems[idx-1]).Checked = true;
                scale = float.Parse(((ToolStripMenuItem)miZoom.DropDownItems[idx-1]).Tag.ToString(), CultureInfo.InvariantCulture);
            }
            else if (e.Delta > 0 && idx < miZoom.DropDownItems.Count-1)
            {
                ((ToolStripMenuItem)miZoom.DropDownItems[idx]).Checked = false;
                ((ToolStripMenuItem)miZoom.DropDownItems[idx+1]).Checked =true;
                scale = float.Parse(((ToolStripMenuItem) miZoom.DropDownItems[idx + 1]).Tag.ToString(), CultureInfo.InvariantCulture);
            }

            Invalidate();

        }
        #endregion

        #region Designer code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Removing a freshly created delegate works because delegates compare by target and
        /// method, so this detaches the constructor's handler from the static event.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing) ViconManager.DataUpdated -= new EventHandler(manager_DataUpdated);
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the context menu: three view items sharing one handler, nine zoom items in
        /// ascending order from 10% to 600% with the factor as a string Tag, 100% checked to match
        /// scale 1.0, and Center View; it also wires the paint and mouse handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.cmMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miView = new System.Windows.Forms.ToolStripMenuItem();
            this.miOrthoXY = new System.Windows.Forms.ToolStripMenuItem();
            this.miOrthoXZ = new System.Windows.Forms.ToolStripMenuItem();
            this.miOrthoYZ = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom10 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom25 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom50 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom75 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom100 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom150 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom200 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom300 = new System.Windows.Forms.ToolStripMenuItem();
            this.miZoom600 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miCenter = new System.Windows.Forms.ToolStripMenuItem();
            this.cmMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmMenu
            // 
            this.cmMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miView,
            this.miZoom,
            this.toolStripMenuItem1,
            this.miCenter});
            this.cmMenu.Name = "cmMenu";
            this.cmMenu.Size = new Size(153, 98);
            // 
            // miView
            // 
            this.miView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miOrthoXY,
            this.miOrthoXZ,
            this.miOrthoYZ});
            this.miView.Name = "miView";
            this.miView.Size = new Size(152, 22);
            this.miView.Text = "View";
            // 
            // miOrthoXY
            // 
            this.miOrthoXY.Checked = true;
            this.miOrthoXY.CheckState = System.Windows.Forms.CheckState.Checked;
            this.miOrthoXY.Name = "miOrthoXY";
            this.miOrthoXY.Size = new Size(152, 22);
            this.miOrthoXY.Text = "Ortho XY";
            this.miOrthoXY.Click += new System.EventHandler(this.miOrthoXY_Click);
            // 
            // miOrthoXZ
            // 
            this.miOrthoXZ.Name = "miOrthoXZ";
            this.miOrthoXZ.Size = new Size(152, 22);
            this.miOrthoXZ.Text = "Ortho XZ";
            this.miOrthoXZ.Click += new System.EventHandler(this.miOrthoXY_Click);
            // 
            // miOrthoYZ
            // 
            this.miOrthoYZ.Name = "miOrthoYZ";
            this.miOrthoYZ.Size = new Size(152, 22);
            this.miOrthoYZ.Text = "Ortho YZ";
            this.miOrthoYZ.Click += new System.EventHandler(this.miOrthoXY_Click);
            // 
            // miZoom
            // 
            this.miZoom.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miZoom10,
            this.miZoom25,
            this.miZoom50,
            this.miZoom75,
            this.miZoom100,
            this.miZoom150,
            this.miZoom200,
            this.miZoom300,
            this.miZoom600});
            this.miZoom.Name = "miZoom";
            this.miZoom.Size = new Size(152, 22);
            this.miZoom.Text = "Zoom";
            // 
            // miZoom10
            // 
            this.miZoom10.Name = "miZoom10";
            this.miZoom10.Size = new Size(152, 22);
            this.miZoom10.Tag = "0.1";
            this.miZoom10.Text = "10%";
            this.miZoom10.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom25
            // 
            this.miZoom25.Name = "miZoom25";
            this.miZoom25.Size = new Size(152, 22);
            this.miZoom25.Tag = "0.25";
            this.miZoom25.Text = "25%";
            this.miZoom25.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom50
            // 
            this.miZoom50.Name = "miZoom50";
            this.miZoom50.Size = new Size(152, 22);
            this.miZoom50.Tag = "0.5";
            this.miZoom50.Text = "50%";
            this.miZoom50.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom75
            // 
            this.miZoom75.Name = "miZoom75";
            this.miZoom75.Size = new Size(152, 22);
            this.miZoom75.Tag = "0.75";
            this.miZoom75.Text = "75%";
            this.miZoom75.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom100
            // 
            this.miZoom100.Checked = true;
            this.miZoom100.CheckState = System.Windows.Forms.CheckState.Checked;
            this.miZoom100.Name = "miZoom100";
            this.miZoom100.Size = new Size(152, 22);
            this.miZoom100.Tag = "1.0";
            this.miZoom100.Text = "100%";
            this.miZoom100.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom150
            // 
            this.miZoom150.Name = "miZoom150";
            this.miZoom150.Size = new Size(152, 22);
            this.miZoom150.Tag = "1.5";
            this.miZoom150.Text = "150%";
            this.miZoom150.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom200
            // 
            this.miZoom200.Name = "miZoom200";
            this.miZoom200.Size = new Size(152, 22);
            this.miZoom200.Tag = "2.0";
            this.miZoom200.Text = "200%";
            this.miZoom200.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom300
            // 
            this.miZoom300.Name = "miZoom300";
            this.miZoom300.Size = new Size(152, 22);
            this.miZoom300.Tag = "3.0";
            this.miZoom300.Text = "300%";
            this.miZoom300.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // miZoom600
            // 
            this.miZoom600.Name = "miZoom600";
            this.miZoom600.Size = new Size(152, 22);
            this.miZoom600.Tag = "6.0";
            this.miZoom600.Text = "600%";
            this.miZoom600.Click += new System.EventHandler(this.miZoom100_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new Size(149, 6);
            // 
            // miCenter
            // 
            this.miCenter.Name = "miCenter";
            this.miCenter.Size = new Size(152, 22);
            this.miCenter.Text = "Center View";
            this.miCenter.Click += new System.EventHandler(this.miCenter_Click);
            // 
            // ViconSubjectView2D
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ContextMenuStrip = this.cmMenu;
            this.Name = "ViconSubjectView2D";
            this.Size = new Size(244, 250);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.ViconSubjectView2D_Paint);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ViconSubjectView2D_MouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ViconSubjectView2D_MouseDown);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ViconSubjectView2D_MouseUp);
            this.cmMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private ContextMenuStrip cmMenu;
        private ToolStripMenuItem miZoom;
        private ToolStripMenuItem miZoom10;
        private ToolStripMenuItem miZoom25;
        private ToolStripMenuItem miZoom50;
        private ToolStripMenuItem miZoom75;
        private ToolStripMenuItem miZoom100;
        private ToolStripMenuItem miZoom150;
        private ToolStripMenuItem miZoom200;
        private ToolStripMenuItem miZoom300;
        private ToolStripMenuItem miZoom600;
        private ToolStripMenuItem miCenter;
        private ToolStripMenuItem miView;
        private ToolStripMenuItem miOrthoXY;
        private ToolStripMenuItem miOrthoXZ;
        private ToolStripMenuItem miOrthoYZ;
        private ToolStripSeparator toolStripMenuItem1;
    }
}
