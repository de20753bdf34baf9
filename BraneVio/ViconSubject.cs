/*
 * Models one tracked subject as three named collections (markers, segments and joints) plus stick
 * pairs, all filled by internal Add methods. Each frame, FinishUpdate settles the markers and
 * recomputes visibility. Once a skeleton definition has bound the subject, it also updates the
 * segments and fills in unseen markers from their segment's pose. NotifyUpdate, called afterwards,
 * raises VisibleChanged only when visibility differs from the last notified value. Invalidate
 * marks the subject and each member as outside the current schema.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraneVio
{
    /// <summary>
    /// A tracked subject returned by the Nexus, made of markers, segments and joints.
    /// </summary>
    public class ViconSubject
    {
        #region Nested Classes

        /// <summary>
        /// A collection of named items, indexed by position and by name.
        /// </summary>
        public abstract class ViconSet<T> : IEnumerable<T>
        {
            /// <summary>
            /// The list keeps insertion order for index access and enumeration, and the dictionary
            /// gives name lookup; Add writes both so they stay in step.
            /// </summary>
            private List<T> lItems = new List<T>();
            private Dictionary<string, T> dItems = new Dictionary<string, T>();

            internal ViconSet() { }

            public T this[int index] { get { return lItems[index]; } }
            public T this[string name] { get { return dItems[name]; } }
            public int Count { get { return lItems.Count; } }
            public bool Contains(string name) { return dItems.ContainsKey(name); }

            internal void Add(string name, T item)
            {
                // Dictionary first: a duplicate name throws here before the list is touched, so
                // the two never disagree.
                dItems.Add(name, item);
                lItems.Add(item);
            }

            public IEnumerator<T> GetEnumerator() { return lItems.GetEnumerator(); }
            IEnumerator IEnumerable.GetEnumerator() { return lItems.GetEnumerator(); }
        }

        public class ViconMarkerSet : ViconSet<ViconMarker> { internal void Add(ViconMarker m) { Add(m.Name, m); } }
        public class ViconSegmentSet : ViconSet<ViconSegment> { }
        public class ViconJointSet : ViconSet<ViconJoint> { }

        #endregion

        [Description("Occurs when the subject becomes visible or stops being visible.")]
        public event EventHandler VisibleChanged;

        internal string name = "";
        internal bool isvalid = false;
        internal bool isbound = false;
        private bool isvisible = false;
        private bool wasvisible = false;
        private ViconMarkerSet markers = new ViconMarkerSet();
        private ViconSegmentSet segments = new ViconSegmentSet();
        private ViconJointSet joints = new ViconJointSet();
        internal List<ViconMarker[]> sticks = new List<ViconMarker[]>();

        internal ViconSubject() { }

        #region Public Properties

        [Description("Gets the name of the subject, which uniquely identifies it.")]
        public string Name { get { return name; } }

        [Description("Returns true if the ViconSubject object is part of the current tracking schema.")]
        public bool IsValid { get { return isvalid; } }

        [Description("Returns true if a skeleton definition (VSK) has been bound to the subject.")]
        public bool IsBound { get { return isbound; } }

        [Description("Returns true if one or more markers of the subject are detected.")]
        public bool IsVisible { get { return isvisible; } }

        [Description("The markers of the subject.")]
        public ViconMarkerSet Markers { get { return markers; } }

        [Description("The segments of the subject.")]
        public ViconSegmentSet Segments { get { return segments; } }

        [Description("The joints of the subject.")]
        public ViconJointSet Joints { get { return joints; } }

        [Description("Pairs of markers joined by sticks in the skeleton definition.")]
        public List<ViconMarker[]> Sticks { get { return sticks; } }

        #endregion

        #region Public Methods

        [Description("Returns the marker that marks the subject's origin.")]
        public ViconMarker GetOriginMarker() { return markers[0]; }

        [Description("Converts a point from world coordinates to the coordinates of the subject's first segment.")]
        public Vector3 WorldToLocal(Vector3 pt)
        {
            ViconSegment s = segments[0];
            // Inverts LocalToWorld: subtract the segment's location, then rotate by the negated
            // angle about the same axis.
            return Rotate(pt - s.Location, s.AngleAxis, -s.AngleValue);
        }

        [Description("Converts a point from the coordinates of the subject's first segment to world coordinates.")]
        public Vector3 LocalToWorld(Vector3 pt)
        {
            ViconSegment s = segments[0];
            return Rotate(pt, s.AngleAxis, s.AngleValue) + s.Location;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Rotates v by theta radians about the unit axis (Rodrigues' formula).
        /// </summary>
        private static Vector3 Rotate(Vector3 v, Vector3 axis, double theta)
        {
            // For example, v=(1,0,0), axis=(0,0,1), theta=π/2: the cosine term is 0, axis×v gives
            // (0,1,0) times 1, and the dot term is 0, giving (0,1,0).
            if (theta == 0) return v;
            return v * Math.Cos(theta) + axis.CrossProduct(v) * Math.Sin(theta) + axis * (axis.DotProduct(v) * (1 - Math.Cos(theta)));
        }

        internal void AddMarker(ViconMarker marker)
        {
            // The back-reference is set before the marker joins the set, so every marker in it
            // knows its subject.
            marker.subject = this;
            markers.Add(marker);
        }

        internal void AddSegment(ViconSegment segment)
        {
            segment.subject = this;
            segments.Add(segment.Name, segment);
        }

        internal void AddJoint(ViconJoint joint)
        {
            joints.Add(joint.Name, joint);
        }

        internal void Invalidate()
        {
            isvalid = false;
            foreach (ViconMarker m in markers) m.Invalidate();
            foreach (ViconSegment s in segments) s.Invalidate();
            foreach (ViconJoint j in joints) j.Invalidate();
        }

        /// <summary>
        /// Updates the markers, then the segments of a bound subject, and the subject's visibility.
        /// </summary>
        internal void FinishUpdate()
        {
            // Visible means at least one marker was detected in this frame; the flag is reset and
            // then rebuilt by OR-ing each marker's flag.
            isvisible = false;
            foreach (ViconMarker m in markers)
            {
                m.FinishUpdate();
                isvisible |= m.IsDetected;
            }
            // Without a skeleton definition there are no segment poses or model positions to
            // rebuild from, so the frame ends with the markers.
            if (!isbound) return;
            foreach (ViconSegment s in segments) s.FinishUpdate();
            // A marker that was not seen takes its place from its segment's pose and its model position.
            foreach (ViconMarker m in markers)
            {
                // A marker is rebuilt only when the manager allows it, the marker itself was
                // missed, another marker of the subject was seen, and the marker has a segment.
                // The flag is recomputed every frame, so a marker seen again stops being rebuilt.
                m.isrecon = ViconManager.Reconstruct && !m.isdetected && isvisible && m.segment != null;
                if (m.isrecon) m.worldcoords = Rotate(m.localcoords, m.segment.AngleAxis, m.segment.AngleValue) + m.segment.Location;
            }
        }

        internal void NotifyUpdate()
        {
            // Compares against the last notified value, not the previous frame, so each change
            // raises the event once.
            if (isvisible == wasvisible) return;
            wasvisible = isvisible;
            if (VisibleChanged != null) VisibleChanged(this, new EventArgs());
        }

        #endregion
    }
}
