using System;
using BraneVio.Space;

namespace ViconFace
{
    public class Flashlight
    {
        private TrackedSubject subject = null;

        public Flashlight(TrackedSubject subject)
        {
            this.subject = subject;
        }

        public TrackedSubject Subject
        {
            get
            {
                return subject;
            }
        }
    }
}
