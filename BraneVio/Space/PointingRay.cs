using BraneVio.Collision;

namespace BraneVio.Space
{
    /// <summary>
    /// A named ray of a TrackedSubject, attached to one of its segments; its direction is kept at unit
    /// length so that distances along it are millimetres.
    /// </summary>
    public class PointingRay : Ray
    {
        private ViconSegment segment;
        private string name;
        private double touchdistance;

        public PointingRay(ViconSegment segment, string name, Vector3 origin, Vector3 direction, double touchdistance)
        {
            this.segment = segment;
            this.name = name;
            this.touchdistance = touchdistance;
            Set(origin, direction);
        }

        [System.ComponentModel.Description("The name of the ray within its subject.")]
        public string Name { get { return name; } }

        [System.ComponentModel.Description("The segment the ray is attached to.")]
        public ViconSegment Segment { get { return segment; } }

        [System.ComponentModel.Description("The distance, in millimetres, within which the ray registers a touch.")]
        public double TouchDistance { get { return touchdistance; } }

        /// <summary>
        /// Sets the origin and the direction, scaled to unit length.
        /// </summary>
        public void Set(Vector3 origin, Vector3 direction)
        {
            if (direction.Magnitude != 0) direction.Normalize();
            Origin = origin;
            Direction = direction;
        }

        /// <summary>
        /// Returns the subject's ray with the given name, or null while the subject is not visible or has no such ray.
        /// </summary>
        internal static PointingRay Find(TrackedSubject subject, string name)
        {
            if (!subject.IsVisible) return null;
            foreach (PointingRay ray in subject.GetPointingRays()) if (ray.Name == name) return ray;
            return null;
        }
    }
}
