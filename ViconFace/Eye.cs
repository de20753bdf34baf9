using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BraneVio;
using BraneVio.Collision;
using BraneVio.Space;

namespace ViconFace
{
    public class Eye
    {
        private const int WINK_FRAMES = 4;
        private const float WINK_STEP = 0.5f;
        private const float PUPIL_MIN = 0.2f;
        private const float PUPIL_MAX = 0.6f;

        private PointF location = new PointF(0, 0);
        private SizeF size = new SizeF(0, 0);
        private float irissize = 0;
        private Control parent = null;
        private DisplayPlane display = null;

        private Color eyecolor = Color.WhiteSmoke;
        private Color iriscolor = Color.FromArgb(48, 96, 160);
        private Color fleshcolor = Color.FromArgb(128, 64, 64);

        private float[] lidoffset = new float[4] { 0, 0, 0, 0 };
        private float[] lidoffsettarget = new float[4] { 0, 0, 0, 0 };
        private int lidspeed = 4;
        private bool closed = false;
        private int wink = 0;

        private TrackedSubject follow = null;
        private string followmarker = "";
        private PointF irisoffset = new PointF(0, 0);
        private PointF irisoffsettarget = new PointF(0, 0);
        private int irisspeed = 5;

        private float pupil = PUPIL_MAX;
        private float pupiltarget = PUPIL_MAX;
        private int pupilspeed = 5;

        public Eye(PointF location, SizeF size, float irisSize, Control parent, DisplayPlane display)
        {
            this.location = location;
            this.size = size;
            this.irissize = irisSize;
            this.parent = parent;
            this.display = display;
        }

        public PointF Location
        {
            set { location = value; }
            get { return location; }
        }
        public SizeF Size
        {
            set { size = value; }
            get { return size; }
        }
        public float IrisSize
        {
            set { irissize = value; }
            get { return irissize; }
        }
        public RectangleF Bounds
        {
            get { return new RectangleF(location.X - size.Width / 2, location.Y - size.Height / 2, size.Width, size.Height); }
        }
        public bool Closed
        {
            get { return closed; }
        }
        public int EyelidSpeed
        {
            set { lidspeed = value; }
            get { return lidspeed; }
        }

        public void Close()
        {
            closed = true;
        }
        public void Open()
        {
            closed = false;
        }
        public void Wink()
        {
            wink = WINK_FRAMES;
        }

        public void SetEyelidOffset(float upperleft, float upperright, float lowerleft, float lowerright)
        {
            lidoffsettarget = new float[] { upperleft, upperright, lowerleft, lowerright };
        }
        public void SetFollow(TrackedSubject subject, string markerName)
        {
            follow = subject;
            followmarker = markerName;
        }

        public void UpdateLight(Flashlight light)
        {
            pupiltarget = PUPIL_MAX;
            PointingRay ray = light.Subject.DefaultPointingRay;
            if (ray == null) return;

            CollisionDetails cd = ray.CollidesWith(display);
            if (!cd.Collides) return;

            PointF p = ToClient(cd.IntersectPoint);
            double d = Math.Sqrt(Math.Pow(p.X - location.X, 2) + Math.Pow(p.Y - location.Y, 2));
            pupiltarget = PUPIL_MIN + (PUPIL_MAX - PUPIL_MIN) * (float)Math.Min(1, d / (size.Width * 4));
        }

        private PointF ToClient(Vector3 world)
        {
            Vector3 s = ViconSpace.WorldToPlane(world, display);
            return parent.PointToClient(new Point((int)s.X, (int)s.Y));
        }

        public void Update()
        {
            float step = 1f / lidspeed;
            if (closed || wink > 0) step = WINK_STEP;
            for (int i = 0; i < lidoffset.Length; i++)
            {
                float target = (closed || wink > 0) ? 0 : lidoffsettarget[i];
                lidoffset[i] = Math.Min(1, Math.Max(0, lidoffset[i] + Math.Min(step, Math.Max(-step, target - lidoffset[i]))));
            }
            if (wink > 0) wink--;

            irisoffsettarget = new PointF(0, 0);
            if (follow != null)
            {
                PointF p = ToClient(follow.Markers[followmarker].Location);
                float rx = (size.Width - irissize) / 2, ry = (size.Height - irissize) / 2;
                float dx = p.X - location.X, dy = p.Y - location.Y;
                float d = (float)Math.Sqrt(dx * dx / (rx * rx) + dy * dy / (ry * ry));
                if (d > 1) { dx /= d; dy /= d; }
                irisoffsettarget = new PointF(dx, dy);
            }
            irisoffset = new PointF(
                irisoffset.X + (irisoffsettarget.X - irisoffset.X) / irisspeed,
                irisoffset.Y + (irisoffsettarget.Y - irisoffset.Y) / irisspeed);

            pupil += (pupiltarget - pupil) / pupilspeed;
        }

        public void Render(Graphics g)
        {
            RectangleF bounds = Bounds;
            GraphicsPath white = new GraphicsPath();
            white.AddEllipse(bounds);
            g.SetClip(white);
            g.FillEllipse(new SolidBrush(eyecolor), bounds);

            PointF c = new PointF(location.X + irisoffset.X, location.Y + irisoffset.Y);
            g.FillEllipse(new SolidBrush(iriscolor), c.X - irissize / 2, c.Y - irissize / 2, irissize, irissize);
            g.FillEllipse(Brushes.Black, c.X - irissize * pupil / 2, c.Y - irissize * pupil / 2, irissize * pupil, irissize * pupil);

            float l = bounds.Left - 1, r = bounds.Right + 1, h = size.Height / 2;
            PointF[] upperlid = new PointF[] {
                new PointF(l, location.Y - lidoffset[0] * h),
                new PointF(location.X - size.Width / 6, location.Y - lidoffset[0] * h),
                new PointF(location.X + size.Width / 6, location.Y - lidoffset[1] * h),
                new PointF(r, location.Y - lidoffset[1] * h),
                new PointF(r, location.Y - h - 1),
                new PointF(l, location.Y - h - 1) };
            PointF[] lowerlid = new PointF[] {
                new PointF(l, location.Y + lidoffset[2] * h),
                new PointF(location.X - size.Width / 6, location.Y + lidoffset[2] * h),
                new PointF(location.X + size.Width / 6, location.Y + lidoffset[3] * h),
                new PointF(r, location.Y + lidoffset[3] * h),
                new PointF(r, location.Y + h + 1),
                new PointF(l, location.Y + h + 1) };

            g.FillPolygon(Brushes.Black, upperlid);
            g.FillPolygon(Brushes.Black, lowerlid);
            Pen lash = new Pen(fleshcolor, 3);
            g.DrawLines(lash, new PointF[] { upperlid[0], upperlid[1], upperlid[2], upperlid[3] });
            g.DrawLines(lash, new PointF[] { lowerlid[0], lowerlid[1], lowerlid[2], lowerlid[3] });
            g.ResetClip();
        }
    }
}
