using System.Collections.Generic;
using BraneVio.Collision;

namespace BraneVio.Space
{
    /// <summary>
    /// The collision of one subject's collision volume with another's, refreshed on each update.
    /// </summary>
    public class SubjectRelation : IRelation
    {
        private TrackedSubject subject;
        private TrackedSubject target;
        private CollisionDetails details = null;
        private Dictionary<string, RaySubjectRelation> dRays = new Dictionary<string, RaySubjectRelation>();

        internal SubjectRelation(TrackedSubject subject, TrackedSubject target)
        {
            this.subject = subject;
            this.target = target;
        }

        [System.ComponentModel.Description("The collision of the two volumes, null while either subject is not visible.")]
        public CollisionDetails Details { get { return details; } }

        /// <summary>
        /// The relation of the first subject's named ray to the second subject's collision volume.
        /// </summary>
        public RaySubjectRelation this[string rayname]
        {
            get
            {
                if (!dRays.ContainsKey(rayname)) dRays.Add(rayname, new RaySubjectRelation(subject, rayname, target));
                return dRays[rayname];
            }
        }

        void IRelation.UpdateStatus()
        {
            // CollisionVolume hands out a copy on each read, so each is read once.
            ICollidible volume = subject.CollisionVolume, targetvolume = target.CollisionVolume;
            details = (subject.IsVisible && target.IsVisible && volume != null && targetvolume != null) ? volume.CollidesWith(targetvolume) : null;
            foreach (IRelation r in new List<RaySubjectRelation>(dRays.Values)) r.UpdateStatus();
        }
    }
}
