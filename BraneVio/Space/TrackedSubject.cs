using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraneVio.Space
{
    /// <summary>
    /// Provides a wrapper for ViconSubject with support for simplified locational and directional tracking, as well as events.
    /// </summary>
    public abstract class TrackedSubject
    {
        /// <summary>
        /// Occurs when the underlying ViconSubject is added or removed.
        /// </summary>
        [Description("Occurs when the underlying ViconSubject is added or removed.")]
        public event SubjectChangedHandler StatusChanged;
        /// <summary>
        /// Occurs when the subject's location changes beyond a threshold.
        /// </summary>
        [Description("Occurs when the subject's location changes beyond a threshold.")]
        public event SubjectChangedHandler SubjectMove;
        /// <summary>
        /// Occurs when the subject's location remains below a threshold for a given period of time.
        /// </summary>
        [Description("Occurs when the subject's location remains below a threshold for a given period of time.")]
        public event SubjectChangedHandler SubjectHover;
        /// <summary>
        /// Occurs when the ViconSubject's visibility changed.
        /// </summary>
        [Description("Occurs when the ViconSubject's visibility changed.")]
        public event SubjectChangedHandler VisibleChanged;
        private string subjectname = "";
        private ViconSubject subject = null;
        /// <summary>
        /// Defines the key of the default pointing ray.
        /// </summary>
        protected string defaultray = "";
        private List<string> lRays = new List<string>();
        private Dictionary<string, PointingRay> dRays = new Dictionary<string, PointingRay>();
        private Vector3 lastorigin = new Vector3();
        private DateTime lastmove = DateTime.Now;
        private int hoverinterval = 500;
        private bool hovernotified = false;
        /// <summary>
        /// Defines the collision volume of this subject, if it has one.
        /// </summary>
        protected BraneVio.Collision.ICollidible collisionvolume = null;
        private int centresegment = 0;
        private Vector3 centremass = new Vector3();
        private Dictionary<ViconMarker, double> motionweight = new Dictionary<ViconMarker, double>();
        private double maxweight = 0;
        private Vector3 velocity = new Vector3();
        private Vector3 lastvelocity = new Vector3();
        private Vector3 acceleration = new Vector3();

        /// <summary>
        /// Creates a new TrackedSubject connected to the specified ViconSubject name.
        /// </summary>
        /// <param name="subjectname"></param>
        public TrackedSubject(string subjectname)
        {
            this.subjectname = subjectname;

            ViconManager.DataUpdated += new EventHandler(ViconManager_DataUpdated);
            ViconManager.SchemaUpdated += new EventHandler(ViconManager_SchemaUpdated);
            UpdateStatus();
        }

        void ViconManager_DataUpdated(object sender, EventArgs e)
        {
            if (subject == null) return;

            // Update rays
            if (lRays.Count > 0) OnUpdatePointingVectors();

            // Update collision volume
            if (collisionvolume != null) OnUpdateCollisionVolume();

            // Update motion
            OnUpdateMotion();

            // See if we've moved

            if ((Location - lastorigin).Magnitude > ViconSpace.SubjectChangeThreshold)
            {
                hovernotified = false;
                lastmove = DateTime.Now;
                lastorigin = Location;

                // FIRE SubjectMove EVENT
                if (SubjectMove != null) SubjectMove(this);
            }
            else // check for hover
                if (!hovernotified && ((DateTime.Now.Ticks - lastmove.Ticks) / TimeSpan.TicksPerMillisecond) > hoverinterval)
                {
                    hovernotified = true;

                    // FIRE SubjectHover EVENT
                    if (SubjectHover != null) SubjectHover(this);
                }
        }

        void ViconManager_SchemaUpdated(object sender, EventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// The name of the underlying ViconSubject.
        /// </summary>
        [Description("The name of the underlying ViconSubject.")]
        public string Name { get { return subjectname; } }

        /// <summary>
        /// The underlying ViconSubject object.
        /// </summary>
        [Description("The underlying ViconSubject object.")]
        public ViconSubject ViconSubject { get { return subject; } }

        /// <summary>
        /// A single point that represents the location of the subject in world coordinates.
        /// </summary>
        [Description("A single point that represents the location of the subject in world coordinates.")]
        public virtual Vector3 Location { get { return GetOrigin(); } }

        /// <summary>
        /// A point that represents the subject's centre of mass.
        /// </summary>
        [Description("A point that represents the subject's centre of mass.")]
        public virtual Vector3 CentreOfMass { get { return ViconSubject.Segments[0].CentreOfMass; } }

        /// <summary>
        /// A marker that represents the subject's centre of mass.
        /// </summary>
        [Description("A marker that represents the subject's centre of mass.")]
        public virtual ViconMarker MassMarker { get { return subject.GetOriginMarker(); } }

        /// <summary>
        /// Returns true if the TrackedSubject contains one or more PointingRays
        /// </summary>
        [Description("Returns true if the TrackedSubject contains one or more PointingRays")]
        public bool CanPoint { get { return lRays.Count > 0; } }

        /// <summary>
        /// Returns a PointingRay that defines the default pointing direction.
        /// </summary>
        [Description("Returns a PointingRay that defines the default pointing direction.")]
        public PointingRay DefaultPointingRay
        {
            get { if (defaultray == string.Empty) return null; else return dRays[defaultray]; }
        }

        /// <summary>
        /// Returns true if the ViconSubject is being tracked by the Vicon system.
        /// </summary>
        [Description("Returns true if the ViconSubject is being tracked by the Vicon system.")]
        public bool IsTracking { get { return subject != null; } }

        /// <summary>
        /// Returns true if the ViconSubject is being tracked and is visible, false otherwise.
        /// </summary>
        [Description("Returns true if the ViconSubject is being tracked and is visible, false otherwise.")]
        public bool IsVisible { get { return ((subject != null) && subject.IsVisible); } }

        /// <summary>
        /// Returns true if the subject is not hovering, false otherwise.
        /// </summary>
        [Description("Returns true if the subject is not hovering, false otherwise.")]
        public bool IsMoving { get { return !hovernotified; } }

        /// <summary>
        /// Gets or sets the number of milliseconds that the TrackedSubject must be (relatively) still before the SubjectHover event is fired.
        /// </summary>
        [Description("Gets or sets the number of milliseconds that the TrackedSubject must be (relatively) still before the SubjectHover event is fired.")]
        public int HoverInterval { get { return hoverinterval; } set { hoverinterval = Math.Max(50, value); } }

        /// <summary>
        /// Returns a pitch value representative of the entire subject.
        /// </summary>
        [Description("Returns a pitch value representative of the entire subject.")]
        public virtual double PitchAngle { get { return subject.Segments[0].PitchAngle; } }

        /// <summary>
        /// Returns a yaw value representative of the entire subject.
        /// </summary>
        [Description("Returns a yaw value representative of the entire subject.")]
        public virtual double YawAngle { get { return subject.Segments[0].YawAngle; } }

        /// <summary>
        /// Returns a roll value representative of the entire subject.
        /// </summary>
        [Description("Returns a roll value representative of the entire subject.")]
        public virtual double RollAngle { get { return subject.Segments[0].RollAngle; } }

        /// <summary>
        /// Returns an elevation angle representative of the entire subject
        /// </summary>
        [Description("Returns an elevation angle representative of the entire subject")]
        public virtual double ElevationAngle { get { return subject.Segments[0].ElevationAngle; } }

        /// <summary>
        /// Returns an azimuth angle representative of the entire subject.
        /// </summary>
        [Description("Returns an azimuth angle representative of the entire subject.")]
        public virtual double AzimuthAngle { get { return subject.Segments[0].AzimuthAngle; } }

        /// <summary>
        /// Returns a velocity magnitude value representative of the entire subject.
        /// </summary>
        [Description("Returns a velocity magnitude value representative of the entire subject.")]
        public virtual double Velocity { get { return velocity.Magnitude; } }

        /// <summary>
        /// Returns an acceleration magnitude value representative of the entire subject.
        /// </summary>
        [Description("Returns an acceleration magnitude value representative of the entire subject.")]
        public virtual double Acceleration { get { return (velocity.Magnitude - lastvelocity.Magnitude); } }

        /// <summary>
        /// Returns a vector of velocity magnitudes in each axis, representative of the entire subject.
        /// </summary>
        [Description("Returns a vector of velocity magnitudes in each axis, representative of the entire subject.")]
        public virtual Vector3 VelocityVector { get { return velocity; } }

        /// <summary>
        /// Returns a vector of acceleration magnitudes in each axis, representative of the entire subject.
        /// </summary>
        [Description("Returns a vector of acceleration magnitudes in each axis, representative of the entire subject.")]
        public virtual Vector3 AccelerationVector { get { return acceleration; } }

        /// <summary>
        /// Returns a collision volume object that approximates the physical space occupied by the subject.
        /// </summary>
        [Description("Returns a collision volume object that approximates the physical space occupied by the subject.")]
        public BraneVio.Collision.ICollidible CollisionVolume { get { if (collisionvolume == null) return null; else return (BraneVio.Collision.ICollidible)collisionvolume.Clone(); } }

        /// <summary>
        /// A collection of markers that belong to the ViconSubject.
        /// </summary>
        public ViconSubject.ViconMarkerSet Markers { get { return ViconSubject.Markers; } }

        /// <summary>
        /// A collection of segments that belong to the ViconSubject.
        /// </summary>
        public ViconSubject.ViconSegmentSet Segments { get { return ViconSubject.Segments; } }

        /// <summary>
        /// A collection of joints that belong to the ViconSubject.
        /// </summary>
        public ViconSubject.ViconJointSet Joints { get { return ViconSubject.Joints; } }

        private void UpdateStatus()
        {
            if (subject == null && ViconManager.HasSubject(subjectname))
            {
                subject = ViconManager.GetSubject(subjectname);
                subject.VisibleChanged += new EventHandler(subject_VisibleChanged);
                hovernotified = true;
                lastorigin = Location;
                OnSubjectAdded();
                OnUpdatePointingVectors();
                OnSetCentreMass(out centresegment, out centremass);
                ProcessCentreMass();
                if (StatusChanged != null) StatusChanged(this);
            }
            else if (subject != null && !ViconManager.HasSubject(subjectname))
            {
                subject.VisibleChanged -= new EventHandler(subject_VisibleChanged);
                subject = null;
                OnSubjectRemoved();
                if (StatusChanged != null) StatusChanged(this);
            }
            else if (subject != null)
            {
                OnSetCentreMass(out centresegment, out centremass);
                ProcessCentreMass();
            }
        }

        /// <summary>
        /// Callback that must create all pointing rays and define the collision volume.
        /// </summary>
        [Description("Callback that must create all pointing rays and define the collision volume.")]
        protected virtual void OnSubjectAdded() { AddPointingRay("Default", subject.Segments[0], 10.0); collisionvolume = new BraneVio.Collision.Sphere(); }

        /// <summary>
        /// Callback that must clear all pointing rays and destroy the collision volume.
        /// </summary>
        [Description("Callback that must clear all pointing rays and destroy the collision volume.")]
        protected virtual void OnSubjectRemoved() { ClearPointingRays(); collisionvolume = null; }

        /// <summary>
        /// Callback that must update all pointing rays according to the current position of subject markers.
        /// </summary>
        [Description("Callback that must update all pointing rays according to the current position of subject markers.")]
        protected virtual void OnUpdatePointingVectors()
        {
            SetPointingRay("Default", subject.Markers[0].Location, subject.Markers[1].Location - subject.Markers[0].Location);
        }

        /// <summary>
        /// Callback that must update the collision volume according to the current position of subject markers.
        /// </summary>
        [Description("Callback that must update the collision volume according to the current position of subject markers.")]
        protected virtual void OnUpdateCollisionVolume()
        {
            Vector3 sum = new Vector3(); double rad = 0; Vector3 centre;
            foreach (ViconMarker m in subject.Markers) { sum += m.Location; }
            centre = sum / subject.Markers.Count;
            foreach (ViconMarker m in subject.Markers)
            {
                rad = Math.Max(rad, (m.Location - centre).Magnitude);
            }
            ((BraneVio.Collision.Sphere)collisionvolume).Set(centre, rad);
        }

        /// <summary>
        /// Callback that must set the centre of mass location, and the segment index that it belongs to.
        /// </summary>
        [Description("Callback that must set the centre of mass location, and the segment index that it belongs to.")]
        protected virtual void OnSetCentreMass(out int segment, out Vector3 position) { segment = 0; position = subject.Segments[centresegment].Markers[0].ModelPosition; }

        private void ProcessCentreMass()
        {
            motionweight.Clear();
            maxweight = 0;

            double d;
            foreach (ViconMarker m in subject.Segments[centresegment].Markers)
            {
                d = (m.ModelPosition - centremass).Magnitude;
                maxweight = Math.Max(maxweight, d);

                motionweight.Add(m, d);
            }
        }

        private void OnUpdateMotion()
        {
            lastvelocity = velocity;

            velocity = new Vector3();
            acceleration = new Vector3();

            double d, total = 0;
            foreach (ViconMarker m in subject.Segments[centresegment].Markers)
            {
                d = motionweight[m];

                if (d == 0)
                {
                    velocity = m.Velocity; acceleration = m.Acceleration; return;
                }

                velocity += m.Velocity * (d / maxweight);
                acceleration += m.Acceleration * (d / maxweight);
                total += d / maxweight;
            }
            if (total > 0) { velocity = velocity / total; acceleration = acceleration / total; }
        }

        /// <summary>
        /// Returns the origin location of the origin marker.
        /// </summary>
        [Description("Returns the origin location of the origin marker.")]
        protected virtual Vector3 GetOrigin() { return subject.Markers[0].Location; }

        /// <summary>
        /// Creates a pointing ray entry for this TrackedSubject, with the given name, attached to the given segment, with the given distance to register a touch.
        /// </summary>
        [Description("Creates a pointing ray entry for this TrackedSubject, with the given name, attached to the given segment, with the given distance to register a touch.")]
        protected void AddPointingRay(string rayname, ViconSegment segment, double touchdistance)
        {
            if (!lRays.Contains(rayname) && !dRays.ContainsKey(rayname))
            {
                if (defaultray == string.Empty)
                {
                    defaultray = rayname;
                }

                lRays.Add(rayname);
                dRays.Add(rayname, new PointingRay(segment, rayname, new Vector3(), new Vector3(), touchdistance));
            }
            else throw new Exception("Cannot add pointing ray.  Ray object or ray name \"" + rayname + "\" already exists for this TrackedSubject.");
        }

        /// <summary>
        /// Removes the pointing ray with the given name, if it exists.
        /// </summary>
        [Description("Removes the pointing ray with the given name, if it exists.")]
        protected void RemovePointingRay(string rayname)
        {
            if (lRays.Contains(rayname) && dRays.ContainsKey(rayname))
            {
                lRays.Remove(rayname);
                dRays.Remove(rayname);

                if (defaultray.Equals(rayname)) { if (lRays.Count > 0) defaultray = lRays[0]; else defaultray = string.Empty; }
            }
            else throw new Exception("Cannot remove pointing ray.  Ray object or ray name \"" + rayname + "\" does not exist in this TrackedSubject.");
        }
        
        /// <summary>
        /// Removes all pointing rays.
        /// </summary>
        [Description("Removes all pointing rays.")]
        protected void ClearPointingRays()
        {
            lRays.Clear();
            dRays.Clear();
            defaultray = string.Empty;
        }

        /// <summary>
        /// Updates the pointing ray data.
        /// </summary>
        [Description("Updates the pointing ray data.")]
        protected void SetPointingRay(string rayname, Vector3 origin, Vector3 direction)
        {
            dRays[rayname].Set(origin, direction);
        }

        /// <summary>
        /// Returns the ray with the given name.
        /// </summary>
        [Description("Returns the ray with the given name.")]
        public PointingRay GetPointingRay(string rayname)
        {
            return dRays[rayname];
        }

        /// <summary>
        /// Returns all pointing rays in the TrackedSubject.
        /// </summary>
        [Description("Returns all pointing rays in the TrackedSubject.")]
        public PointingRay[] GetPointingRays()
        {
            PointingRay[] ret = new PointingRay[lRays.Count];

            for (int i = 0; i < lRays.Count; i++)
            {
                ret[i] = dRays[lRays[i]];
            }

            return ret;
        }

        /// <summary>
        /// Converts a 3D point from world coordinates to subject coordinates.
        /// </summary>
        public Vector3 WorldToSubject(Vector3 pt) { return subject.WorldToLocal(pt); }
        /// <summary>
        /// Converts a 3D point from subject coordinates to world coordinates.
        /// </summary>
        public Vector3 SubjectToWorld(Vector3 pt) { return subject.LocalToWorld(pt); }

        void subject_VisibleChanged(object sender, EventArgs e)
        {
            if (VisibleChanged != null) VisibleChanged(this);
        }
    }
}
