/*
 * Animates and draws a mouth whose lip shape, teeth gap and tongue position are values that ease
 * toward targets. The Set methods store targets only; each Update call moves every value a fixed
 * fraction of its remaining distance, clamps it to [-1, 1] and rebuilds the two lip polygons from
 * the lip offsets. Render paints a dark interior, the tongue, two teeth bars and finally black lip
 * polygons over everything outside the lip lines.
 */
using System;
using System.Drawing;
using BraneVio;

namespace ViconFace
{
    public class Mouth
    {
        /// <summary>
        /// Its setter writes current lip offsets directly, so it jumps instead of easing; only
        /// Indifferent has a case.
        /// </summary>
        private Face.Expression expression = Face.Expression.Indifferent;
        private PointF location = new PointF(0, 0);
        private SizeF size = new SizeF(0, 0);

        private Color toothcolor = Color.WhiteSmoke;
        private Color darkfleshcolor = Color.FromArgb(64, 32, 32);
        private Color fleshcolor = Color.FromArgb(128, 64, 64);

        private PointF tongueoffset = new PointF(0, 0);
        private PointF tongueoffsettarget = new PointF(0, 0);
        private PointF tonguechange = new PointF(0, 0);

        /// <summary>
        /// Index 0 is the left corner, 1 and 2 the inner points at a sixth of the width either side
        /// of centre, 3 the right corner; the lower arrays use the same order.
        /// </summary>
        private float[] upperlipoffset = new float[4] { 0, 0, 0, 0 };
        private float[] upperlipoffsettarget = new float[4] { 0, 0, 0, 0 };
        private float[] upperlipchange = new float[4] { 0, 0, 0, 0 };

        private float[] lowerlipoffset = new float[4] { 0, 0, 0, 0 };
        private float[] lowerlipoffsettarget = new float[4] { 0, 0, 0, 0 };
        private float[] lowerlipchange = new float[4] { 0, 0, 0, 0 };

        private PointF[] upperlip = new PointF[6];
        private PointF[] lowerlip = new PointF[6];

        private float teethgap = 0;
        private float teethgaptarget = 0;
        private float teethgapchange = 0;

        /// <summary>
        /// Divisors of the remaining distance per Update; a larger value means slower easing.
        /// </summary>
        private int lipspeed = 15;
        private int teethspeed = 5;
        private int tonguespeed = 10;

        public Mouth(PointF location, SizeF size)
        {
            this.location = location;
            this.size = size;
        }

        public Face.Expression Expression
        {
            set
            {
                expression = value;
                switch (expression)
                {
                    case Face.Expression.Indifferent:
                        upperlipoffset = new float[] { 0, 0.5f, 0.5f, 0 };
                        lowerlipoffset = new float[] { 0, 0.5f, 0.5f, 0 };
                        break;
                }
            }
            get
            {
                return expression;
            }
        }

        /// <summary>
        /// Replaces the target arrays; the current offsets move toward them only in Update.
        /// </summary>
        public void SetLipOffset(float u1, float u2, float u3, float u4, float l1, float l2, float l3, float l4)
        {
            upperlipoffsettarget = new float[] { u1, u2, u3, u4 };
            lowerlipoffsettarget = new float[] { l1, l2, l3, l4 };
            
        }
        public void SetTeethGap(float gap)
        {
            teethgaptarget = gap;
        }
        public void SetTongueOffset(float x, float y)
        {
            tongueoffsettarget = new PointF(x, y);
        }

        /// <summary>
        /// Each offset moves by remaining distance over lipspeed: from 0 toward 1 with lipspeed 15
        /// it is 0.067 after one call and 0.129 after two, slowing as it nears the target.
        /// </summary>
        private void UpdateLips()
        {
            for (int i = 0; i < upperlipchange.Length; i++)
            {
                upperlipchange[i] = (upperlipoffsettarget[i] - upperlipoffset[i]) / lipspeed;
                lowerlipchange[i] = (lowerlipoffsettarget[i] - lowerlipoffset[i]) / lipspeed;

                upperlipoffset[i] = Math.Min(1, Math.Max(-1, upperlipoffset[i] + upperlipchange[i]));
                lowerlipoffset[i] = Math.Min(1, Math.Max(-1, lowerlipoffset[i] + lowerlipchange[i]));
            }

            // Four lip-line points plus two outer points 4/3 of the height above the centre close
            // a polygon that covers everything above the upper lip; the extra pixel at each side
            // reaches past the mouth's edges. With height 37.5 and offset 0.5 the inner point sits
            // 9.4 above the centre and the top edge 50 above.
            upperlip[0] = new PointF(location.X - size.Width / 2 - 1, location.Y - upperlipoffset[0] * size.Height / 2);
            upperlip[1] = new PointF(location.X - size.Width / 6, location.Y - upperlipoffset[1] * size.Height / 2);
            upperlip[2] = new PointF(location.X + size.Width / 6, location.Y - upperlipoffset[2] * size.Height / 2);
            upperlip[3] = new PointF(location.X + size.Width / 2 + 1, location.Y - upperlipoffset[3] * size.Height / 2);
            upperlip[4] = new PointF(location.X + size.Width / 2 + 1, location.Y - size.Height * 4 / 3);
            upperlip[5] = new PointF(location.X - size.Width / 2 - 1, location.Y - size.Height * 4 / 3);

            // Mirror of the upper lip: offsets push points downward, and the outer points sit 4/3
            // of the height below the centre.
            lowerlip[0] = new PointF(location.X - size.Width / 2 - 1, location.Y + lowerlipoffset[0] * size.Height / 2);
            lowerlip[1] = new PointF(location.X - size.Width / 6, location.Y + lowerlipoffset[1] * size.Height / 2);
            lowerlip[2] = new PointF(location.X + size.Width / 6, location.Y + lowerlipoffset[2] * size.Height / 2);
            lowerlip[3] = new PointF(location.X + size.Width / 2 + 1, location.Y + lowerlipoffset[3] * size.Height / 2);
            lowerlip[4] = new PointF(location.X + size.Width / 2 + 1, location.Y + size.Height * 4 / 3);
            lowerlip[5] = new PointF(location.X - size.Width / 2 - 1, location.Y + size.Height * 4 / 3);
        }

        /// <summary>
        /// Lips first, then teeth gap and tongue, each eased and clamped the same way.
        /// </summary>
        public void Update()
        {
            UpdateLips();
            teethgapchange = (teethgaptarget - teethgap) / teethspeed;
            teethgap = Math.Min(1, Math.Max(-1, teethgap + teethgapchange));


            tonguechange = new PointF(
                (tongueoffsettarget.X - tongueoffset.X) / tonguespeed,
                (tongueoffsettarget.Y - tongueoffset.Y) / tonguespeed);
            tongueoffset = new PointF(
                Math.Min(1, Math.Max(-1, tongueoffset.X + tonguechange.X)),
                Math.Min(1, Math.Max(-1, tongueoffset.Y + tonguechange.Y)));
        }

        /// <summary>
        /// Paint order matters: the lip polygons come last and hide whatever lies outside the lip
        /// lines.
        /// </summary>
        public void Render(Graphics g)
        {
            RectangleF bounds;

            bounds = new RectangleF(location.X - size.Width / 2, location.Y - size.Height / 2, size.Width, size.Height);
            using (SolidBrush b = new SolidBrush(darkfleshcolor)) g.FillRectangle(b, bounds);

            // The tongue ellipse shifts by a quarter width per unit of horizontal offset and half
            // the height per unit of vertical offset.
            bounds = new RectangleF(location.X - size.Width / 4 + tongueoffset.X * size.Width / 4, location.Y - size.Height / 6 + tongueoffset.Y * size.Height / 2, size.Width / 2, size.Height);
            using (SolidBrush b = new SolidBrush(fleshcolor)) g.FillEllipse(b, bounds);

            // The upper teeth hang from the top edge and the lower teeth stand on the bottom edge,
            // each teethgap times half the height tall; a gap of 1 makes them meet at the centre,
            // 0 hides them.
            bounds = new RectangleF(location.X - size.Width * 7 / 16, location.Y - size.Height / 2, size.Width * 7 / 8, teethgap * size.Height / 2);
            using (SolidBrush b = new SolidBrush(toothcolor)) g.FillRectangle(b, bounds);

            bounds = new RectangleF(location.X - size.Width * 7 / 16, location.Y + (1 - teethgap) * size.Height / 2, size.Width * 7 / 8, teethgap * size.Height / 2);
            using (SolidBrush b = new SolidBrush(toothcolor)) g.FillRectangle(b, bounds);

            g.FillPolygon(Brushes.Black, upperlip);
            g.FillPolygon(Brushes.Black, lowerlip);
        }
    }
}
