using System.Collections.Generic;

namespace BraneVio.Space
{
    /// <summary>
    /// Relates a subject's pointing rays to a display, one RayPlaneRelation per ray name.
    /// </summary>
    public class PlaneSubjectRelation : IRelation
    {
        private TrackedSubject subject;
        private DisplayPlane display;
        private Dictionary<string, RayPlaneRelation> dRays = new Dictionary<string, RayPlaneRelation>();

        internal PlaneSubjectRelation(TrackedSubject subject, DisplayPlane display)
        {
            this.subject = subject;
            this.display = display;
        }

        /// <summary>
        /// The relation of the named ray to the display, made on first use so it can be taken before the subject appears.
        /// </summary>
        public RayPlaneRelation this[string rayname]
        {
            get
            {
                if (!dRays.ContainsKey(rayname)) dRays.Add(rayname, new RayPlaneRelation(subject, rayname, display));
                return dRays[rayname];
            }
        }

        void IRelation.UpdateStatus()
        {
            foreach (IRelation r in new List<RayPlaneRelation>(dRays.Values)) r.UpdateStatus();
        }
    }
}
