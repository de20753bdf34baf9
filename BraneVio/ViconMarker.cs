/*
 * Keeps the latest state of one tracked marker. AddTag collects its tags by label, and
 * FinishUpdate then builds the world position from the P-X, P-Y and P-Z tags and sets the
 * detection flag. On each data update whose ViconManager.dataupdates count is a multiple of
 * HistoryInterval, FinishUpdate also pushes a frame into the nested MarkerHistory. MarkerHistory
 * keeps a sliding window of timestamped frames and recomputes smoothed velocity and acceleration
 * on each push. Invalidate marks the marker as no longer part of the schema and raises
 * Invalidated.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace BraneVio
{
    public class ViconMarker
    {
        [Description("Occurs when the schema has changed and the current marker information is no longer valid.")]
        public event EventHandler Invalidated;
        public struct HistoryFrame
        {
            /// <summary>
            /// Set from DateTime.Now when AdvanceHistory runs, so rates are measured in wall-clock
            /// time between calls.
            /// </summary>
            public DateTime TimeStamp;
            public Vector3 WorldLocation;
            public bool IsDetected;
            public bool IsReconstructed;
        };

        /// <summary>
        /// Sliding window of frames plus the velocity and acceleration derived from them, updated
        /// only through AdvanceHistory.
        /// </summary>
        public class MarkerHistory
        {
            /// <summary>
            /// Ordered oldest first; new frames are appended at the end and the oldest are dropped
            /// from index 0.
            /// </summary>
            private List<HistoryFrame> lHistory = new List<HistoryFrame>();
            private Vector3 velocity = new Vector3();
            /// <summary>
            /// Both stay zero vectors until enough frames exist: three for velocity, four for
            /// acceleration.
            /// </summary>
            private Vector3 acceleration = new Vector3();

            internal MarkerHistory() { }

            public int Depth { get { return lHistory.Count; } }
            public Vector3 Velocity { get { return velocity; } }
            public Vector3 Acceleration { get { return acceleration; } }

            /// <summary>
            /// Index 0 is the newest frame and Depth - 1 the oldest; with Depth 5, index 0 reads
            /// lHistory[4].
            /// </summary>
            public HistoryFrame this[int index] { get { return lHistory[Depth - index - 1]; } }

            internal void AdvanceHistory(Vector3 newloc, bool newdet, bool newrecon)
            {
                // Holds the lock on this history object while the list and both rates change.
                lock (this)
                {
                    HistoryFrame newframe = new HistoryFrame();
                    newframe.TimeStamp = DateTime.Now;
                    newframe.WorldLocation = newloc;
                    newframe.IsDetected = newdet;
                    newframe.IsReconstructed = newrecon;

                    //Add new value to viconhistory
                    lHistory.Add(newframe);

                    //Remove old values, if history is deeper than preferred limit
                    while (lHistory.Count > ViconManager.HistoryDepth) lHistory.RemoveAt(0);

                    //Dont set velocity until we have enough history to smooth properly
                    if (lHistory.Count < 3) return;

                    velocity = new Vector3();
                    // The delta count n is capped by the frames held minus two and by
                    // HistorySmooth minus one; with 5 frames and HistorySmooth 3, n = min(3, 2) =
                    // 2 and first = 5 - 1 - 2 = 2.
                    Vector3[] lDeltas = new Vector3[Math.Min(lHistory.Count - 2, ViconManager.HistorySmooth - 1)];
                    //The deltas are taken over the newest frames, ending with the frame just added
                    int first = lHistory.Count - 1 - lDeltas.Length;

                    int i;
                    // Same bound as the array length, so after the loop i equals n and first + i
                    // is the newest frame.
                    for (i = 0; i < lHistory.Count - 2 && i < ViconManager.HistorySmooth - 1; i++)
                    {
                        lDeltas[i].X = lHistory[first + i + 1].WorldLocation.X - lHistory[first + i].WorldLocation.X;
                        lDeltas[i].Y = lHistory[first + i + 1].WorldLocation.Y - lHistory[first + i].WorldLocation.Y;
                        lDeltas[i].Z = lHistory[first + i + 1].WorldLocation.Z - lHistory[first + i].WorldLocation.Z;
                        velocity.X += lDeltas[i].X;
                        velocity.Y += lDeltas[i].Y;
                        velocity.Z += lDeltas[i].Z;
                    }
                    // The summed deltas equal the newest position minus the position at first, so
                    // dividing by the seconds between those two frames gives average velocity per
                    // second.
                    double interval = (lHistory[first + i].TimeStamp.Ticks - lHistory[first].TimeStamp.Ticks) / (double)TimeSpan.TicksPerSecond;
                    velocity = velocity / interval;

                    //Dont set acceleration until we have more than one velocity delta to measure
                    if (lHistory.Count < 4) return;

                    acceleration = new Vector3();
                    // Holds n - 1 differences between consecutive deltas; their sum collapses to
                    // the last delta minus the first.
                    Vector3[] lAccel = new Vector3[lDeltas.Length - 1];
                    for (i = 0; i < lDeltas.Length - 1; i++)
                    {
                        lAccel[i].X = lDeltas[i + 1].X - lDeltas[i].X;
                        lAccel[i].Y = lDeltas[i + 1].Y - lDeltas[i].Y;
                        lAccel[i].Z = lDeltas[i + 1].Z - lDeltas[i].Z;
                        acceleration.X += lAccel[i].X;
                        acceleration.Y += lAccel[i].Y;
                        acceleration.Z += lAccel[i].Z;
                    }
                    //The summed change of the deltas over the mean frame time is a change of velocity, taken over i frames
                    acceleration = acceleration / (interval / lDeltas.Length * interval / lDeltas.Length * i);
                }
            }
        }

        internal string name = "";
        private bool isvalid = true;
        /// <summary>
        /// Keyed by tag label, so each label can be added once; Dictionary.Add throws on a
        /// duplicate.
        /// </summary>
        private Dictionary<string, ViconTag> dTags = new Dictionary<string, ViconTag>();
        private MarkerHistory history = new MarkerHistory();
        internal ViconSubject subject = null;
        internal ViconSegment segment = null;
        internal Vector3 worldcoords = new Vector3();
        internal Vector3 localcoords = new Vector3();
        internal bool isrequired = false;
        internal bool isdetected = false;
        internal bool isrecon = false;

        internal ViconMarker() { }

        #region Start Public Properties
        [Description("Gets the name of the segment, which uniquely identifies it within the subject.")]
        public string Name
        {
            get { return name; }
        }

        [Description("Returns a list of pre-parsed vicon tags for manual access to joint information.")]
        public List<ViconTag> Tags
        {
            // Builds a new list on each call, so callers cannot change the marker's tags through
            // it.
            get {List<ViconTag> lTags = new List<ViconTag>(); lTags.AddRange(dTags.Values); return lTags; }
        }

        [Description("Returns true if the ViconSegment object is part of the current tracking schema.")]
        public bool IsValid
        {
            get { return isvalid; }
        }

        [Description("Returns the marker's position in World Coordinates.")]
        public Vector3 Location
        {
            get { return worldcoords; }
        }

        [Description("A vector containing the velocity of the marker along each axis.")]
        public Vector3 Velocity
        {
            get { return history.Velocity; }
        }

        [Description("A vector containing the acceleration of the marker along each axis.")]
        public Vector3 Acceleration
        {
            get { return history.Acceleration; }
        }

        [Description("Returns the parent ViconSubject object.")]
        public ViconSubject Parent
        {
            get { return subject; }
        }

        [Description("Returns true if the marker is one of the required basis markers, false if not.")]
        public bool IsRequired
        {
            get { return isrequired; }
        }

        [Description("Returns true if the marker position was detected by the Nexus, false if it was not visible.")]
        public bool IsDetected
        {
            get { return isdetected; }
        }

        [Description("Returns true if the marker was not visible, and it's position was reconstructed.")]
        public bool IsReconstructed
        {
            get { return isrecon; }
        }

        [Description("Returns true if the marker position was detected by the Nexus, or its value was reconstructed.  Returns false if the position could not be found by either method.")]
        public bool IsAvailable
        {
            get { return isdetected || isrecon; }
        }

        [Description("Returns the marker's position within the model/skeleton definition.")]
        public Vector3 ModelPosition
        {
            get { return localcoords; }
        }

        [Description("Returns the history queue for this marker.")]
        public MarkerHistory History
        {
            get { return history; }
        }
        #endregion End Public Properties

        internal void AddTag(ViconTag tag)
        {
            dTags.Add(tag.Label, tag);
        }

        internal void FinishUpdate()
        {
            // Needs tags labelled P-X, P-Y and P-Z to be present; otherwise the dictionary lookup
            // throws KeyNotFoundException.
            worldcoords = new Vector3(dTags["P-X"].Value, dTags["P-Y"].Value, dTags["P-Z"].Value);
            // An exact zero position counts as not detected, so a marker lying precisely at the
            // origin reads as unavailable.
            isdetected = !(worldcoords.Magnitude == 0.0);

            if (ViconManager.dataupdates % ViconManager.HistoryInterval == 0)
            {
                // Passes the position and flags just set, and isrecon as currently held.
                history.AdvanceHistory(Location, IsDetected, IsReconstructed);

            }
        }

        internal void Invalidate()
        {
            // Nothing in this class sets isvalid back to true, so invalidation is permanent for
            // this object.
            isvalid = false;
            // The marker itself is the sender, with empty event arguments.
            if (Invalidated != null) Invalidated(this, new EventArgs());
        }
    }
}
