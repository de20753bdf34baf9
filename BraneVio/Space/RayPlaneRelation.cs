/*
 * Each UpdateStatus looks up the subject's named ray and tests it against the display. It
 * recomputes the distance, the screen pixel, whether that pixel lies within the screen bounds and
 * whether the distance is within the ray's touch distance. It then compares these with the values
 * saved at the start to raise TouchDown and TouchUp on touch changes and PointMove on a changed
 * distance or pixel.
 */
using System;
using System.Drawing;
using BraneVio.Collision;

namespace BraneVio.Space
{
    /// <summary>
    /// Follows where one pointing ray of a subject meets a display.
    /// </summary>
    public class RayPlaneRelation : IRelation
    {
        public event RayPlaneUpdateHandler PointMove;
        public event RayPlaneUpdateHandler TouchDown;
        public event RayPlaneUpdateHandler TouchUp;

        private TrackedSubject parent;
        private string rayname;
        private DisplayPlane display;
        /// <summary>
        /// NaN marks no hit; the other fields likewise start as no hit, at pixel (0,0).
        /// </summary>
        private double distance = double.NaN;
        private bool pointstoward = false;
        private bool pointsinto = false;
        private bool istouching = false;
        private Point screenpoint = new Point();

        internal RayPlaneRelation(TrackedSubject parent, string rayname, DisplayPlane display)
        {
            this.parent = parent;
            this.rayname = rayname;
            this.display = display;
        }

        [System.ComponentModel.Description("The subject that owns the ray.")]
        public TrackedSubject RayParent { get { return parent; } }

        [System.ComponentModel.Description("The distance in millimetres along the ray to the display, NaN when it does not point toward it.")]
        public double Distance { get { return distance; } }

        [System.ComponentModel.Description("Returns true if the ray meets the display's plane ahead of it.")]
        public bool PointsToward { get { return pointstoward; } }

        [System.ComponentModel.Description("Returns true if the ray meets the display within its screen.")]
        public bool PointsInto { get { return pointsinto; } }

        [System.ComponentModel.Description("Returns true if the ray points toward the display within its touch distance.")]
        public bool IsTouching { get { return istouching; } }

        [System.ComponentModel.Description("The screen point, in pixels, where the ray meets the display.")]
        public Point ScreenIntersection { get { return screenpoint; } }

        void IRelation.UpdateStatus()
        {
            double lastdistance = distance;
            Point lastpoint = screenpoint;
            bool wastouching = istouching;

            PointingRay ray = PointingRay.Find(parent, rayname);
            CollisionDetails cd = (ray == null) ? null : ray.CollidesWith(display);
            pointstoward = (cd != null) && cd.Collides;
            distance = pointstoward ? cd.Distance : double.NaN;
            if (pointstoward)
            {
                // WorldToPlane gives pixel coordinates for a DisplayPlane, so rounding the result
                // yields the screen pixel.
                Vector3 s = ViconSpace.WorldToPlane(cd.IntersectPoint, display);
                screenpoint = new Point((int)Math.Round(s.X), (int)Math.Round(s.Y));
            }
            // On a miss, screenpoint keeps its last value, but PointsInto and IsTouching are still
            // forced false.
            pointsinto = pointstoward && display.Screen.Bounds.Contains(screenpoint);
            // ray is non-null whenever pointstoward is true, because cd is null without a ray.
            istouching = pointstoward && distance <= ray.TouchDistance;

            // Touch events fire before PointMove within a single update.
            if (istouching && !wastouching && TouchDown != null) TouchDown(this);
            if (!istouching && wastouching && TouchUp != null) TouchUp(this);
            // Uses Equals rather than !=, so NaN to NaN counts as unchanged and a ray that keeps
            // missing raises no PointMove on every update.
            if ((!distance.Equals(lastdistance) || screenpoint != lastpoint) && PointMove != null) PointMove(this);
        }
    }
}
