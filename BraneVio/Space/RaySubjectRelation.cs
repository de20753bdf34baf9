/*
 * Each UpdateStatus looks up the named ray and the target's collision volume again and stores
 * their collision. It stores null when the ray is missing, the target is hidden or the target has
 * no volume, and Details returns whatever the last update left.
 */
using BraneVio.Collision;

namespace BraneVio.Space
{
    /// <summary>
    /// The collision of one subject's pointing ray with another subject's collision volume.
    /// </summary>
    public class RaySubjectRelation : IRelation
    {
        private TrackedSubject parent;
        private string rayname;
        private TrackedSubject target;
        private CollisionDetails details = null;

        internal RaySubjectRelation(TrackedSubject parent, string rayname, TrackedSubject target)
        {
            this.parent = parent;
            this.rayname = rayname;
            this.target = target;
        }

        [System.ComponentModel.Description("The collision of the ray with the volume, null while either is missing.")]
        public CollisionDetails Details { get { return details; } }

        void IRelation.UpdateStatus()
        {
            PointingRay ray = PointingRay.Find(parent, rayname);
            ICollidible volume = target.CollisionVolume;
            // The ray subject's own visibility is checked inside PointingRay.Find.
            details = (ray != null && target.IsVisible && volume != null) ? ray.CollidesWith(volume) : null;
        }
    }
}
