using System;
using System.Collections.Generic;
using BraneVio.Collision;

namespace BraneVio.Space
{
    /// <summary>
    /// Holds the tracked subjects and displays of a space and the relations between them, which it
    /// updates each time the ViconManager receives data.
    /// </summary>
    public class ViconSpace
    {
        private static double subjectchangethreshold = 10.0;

        private List<TrackedSubject> lSubjects = new List<TrackedSubject>();
        private List<DisplayPlane> lDisplays = new List<DisplayPlane>();
        private Dictionary<KeyValuePair<object, object>, IRelation> dRelations = new Dictionary<KeyValuePair<object, object>, IRelation>();

        public ViconSpace() { }

        #region Static Members

        [System.ComponentModel.Description("Gets or sets the distance in millimetres a subject must move to count as moving.")]
        public static double SubjectChangeThreshold
        {
            get { return subjectchangethreshold; }
            set { subjectchangethreshold = value; }
        }

        /// <summary>
        /// Turns an angle in radians from -90 to 90 into degrees: signed, as it is (from -90 to 90); unsigned, placed
        /// in the quadrant given by the sign of x, from 0 to 360 (0 = +X, 90 = +Y, 180 = -X, 270 = -Y).
        /// </summary>
        public static double GetAngleDegrees(double radians, double x, bool signed)
        {
            double angle = radians * 180 / Math.PI;
            if (signed) return angle;
            if (x < 0) angle = 180 - angle;
            if (angle < 0) angle += 360;
            return angle;
        }

        /// <summary>
        /// Converts a world point to plane coordinates: Z is millimetres along the normal; X and Y are the
        /// screen's pixels for a DisplayPlane, else millimetres along two axes across the plane.
        /// </summary>
        public static Vector3 WorldToPlane(Vector3 pt, Plane plane)
        {
            Vector3 x, y, n, origin, screen;
            double sx, sy;
            Axes(plane, out x, out y, out n, out origin, out sx, out sy, out screen);
            Vector3 r = pt - origin;
            return new Vector3(r.DotProduct(x) * sx + screen.X, r.DotProduct(y) * sy + screen.Y, r.DotProduct(n));
        }

        /// <summary>
        /// Converts plane coordinates (as WorldToPlane gives them) back to a world point.
        /// </summary>
        public static Vector3 PlaneToWorld(Plane plane, Vector3 pt)
        {
            Vector3 x, y, n, origin, screen;
            double sx, sy;
            Axes(plane, out x, out y, out n, out origin, out sx, out sy, out screen);
            return origin + x * ((pt.X - screen.X) / sx) + y * ((pt.Y - screen.Y) / sy) + n * pt.Z;
        }

        /// <summary>
        /// The plane's axes, origin and scales; screen is the top-left pixel of a DisplayPlane's screen, else zero.
        /// </summary>
        private static void Axes(Plane plane, out Vector3 x, out Vector3 y, out Vector3 n, out Vector3 origin, out double sx, out double sy, out Vector3 screen)
        {
            n = plane.Normal;
            n.Normalize();
            DisplayPlane d = plane as DisplayPlane;
            if (d != null)
            {
                x = d.XAxis; y = d.YAxis; origin = d.corners[0];
                sx = d.Screen.Bounds.Width / d.Width;
                sy = d.Screen.Bounds.Height / d.Height;
                screen = new Vector3(d.Screen.Bounds.X, d.Screen.Bounds.Y, 0);
                return;
            }
            x = n.CrossProduct(new Vector3(0, 0, 1));
            if (x.Magnitude == 0) x = n.CrossProduct(new Vector3(0, 1, 0));
            x.Normalize();
            y = n.CrossProduct(x);
            origin = plane.Point;
            sx = sy = 1;
            screen = new Vector3();
        }

        #endregion

        #region Public Methods

        public void AddSubject(TrackedSubject subject)
        {
            if (!lSubjects.Contains(subject)) lSubjects.Add(subject);
            Listen();
        }

        public void AddDisplay(DisplayPlane display)
        {
            if (!lDisplays.Contains(display)) lDisplays.Add(display);
            Listen();
        }

        [System.ComponentModel.Description("Returns the relation between a subject's pointing rays and a display.")]
        public PlaneSubjectRelation GetRelation(TrackedSubject subject, DisplayPlane display)
        {
            KeyValuePair<object, object> key = new KeyValuePair<object, object>(subject, display);
            if (!dRelations.ContainsKey(key)) dRelations.Add(key, new PlaneSubjectRelation(subject, display));
            Listen();
            return (PlaneSubjectRelation)dRelations[key];
        }

        [System.ComponentModel.Description("Returns the relation between the collision volumes of two subjects.")]
        public SubjectRelation GetRelation(TrackedSubject subject, TrackedSubject target)
        {
            KeyValuePair<object, object> key = new KeyValuePair<object, object>(subject, target);
            if (!dRelations.ContainsKey(key)) dRelations.Add(key, new SubjectRelation(subject, target));
            Listen();
            return (SubjectRelation)dRelations[key];
        }

        #endregion

        /// <summary>
        /// (Re)attaches the update handler last, so that relations update after the subjects made so far.
        /// </summary>
        private void Listen()
        {
            ViconManager.DataUpdated -= new EventHandler(ViconManager_DataUpdated);
            ViconManager.DataUpdated += new EventHandler(ViconManager_DataUpdated);
        }

        private void ViconManager_DataUpdated(object sender, EventArgs e)
        {
            foreach (IRelation r in new List<IRelation>(dRelations.Values)) r.UpdateStatus();
        }
    }
}
