using System;
using System.Collections.Generic;
using BraneVio.Space;

namespace BraneVio
{
    /// <summary>
    /// Defines a rigid body within a subject.
    /// Contains reference to the markers belonging to the segment,
    /// as well as its associated dynamic information and angle within the subject.
    /// </summary>
    public class ViconSegment
    {
        #region Properties

        /// <summary>
        /// Occurs when the schema has changed and the current segment information is no longer valid.
        /// </summary>
        [System.ComponentModel.Description("Occurs when the schema has changed and the current segment information is no longer valid.")]
        public event EventHandler Invalidated;

        internal string name = "";
        internal bool isvalid = false;

        private Dictionary<string, ViconTag> dTags = new Dictionary<string, ViconTag>();
        private Vector3 angleaxis;

        internal ViconSubject subject = null;      //Encompassing subject
        internal ViconSubject.ViconMarkerSet markers = new ViconSubject.ViconMarkerSet();  //Marker set on segment

        internal ViconSkeletonSegmentParameters parameters = null;

        private double theta = 0;       //Rotation angle
        private double inclineangle = 0;
        private double lateralangle = 0;

        #endregion

        /// <summary>
        /// Initializes a new ViconSegment object.
        /// </summary>
        public ViconSegment()
        {
        }

        #region Accessors

        /// <summary>
        /// Gets the name of the segment, which uniquely identifies it within the subject.
        /// </summary>
        [System.ComponentModel.Description("Gets the name of the segment, which uniquely identifies it within the subject.")]
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Returns the set of ViconTags derived from NEXUS Segment Tags.
        /// </summary>
        public List<ViconTag> Tags
        {
            get
            {
                List<ViconTag> list = new List<ViconTag>();
                list.AddRange(dTags.Values);
                return list;
            }
        }

        /// <summary>
        /// Returns true if the ViconSegment object is part of the current tracking schema.
        /// </summary>
        [System.ComponentModel.Description("Returns true if the ViconSegment object is part of the current tracking schema.")]
        public bool IsValid
        {
            get { return isvalid; }
        }

        /// <summary>
        /// The angle of the segment, relative to the Angle Axis.
        /// </summary>
        [System.ComponentModel.Description("The angle of the segment, relative to the Angle Axis.")]
        public double AngleValue
        {
            get { return theta; }
        }

        /// <summary>
        /// Returns a normalized vector representing the axis of the angle.
        /// </summary>
        [System.ComponentModel.Description("Returns a normalized vector representing the axis of the angle.")]
        public Vector3 AngleAxis
        {
            get { return angleaxis; }
        }

        /// <summary>
        /// The angle between the segment and the "ground" (X/Y plane).
        /// </summary>
        [System.ComponentModel.Description("The angle between the segment and the \"ground\" (X/Y plane).")]
        public double ElevationAngle
        {
            get { return inclineangle; }
        }

        /// <summary>
        /// The angle of the segment about the Z axis, where 0 is the +X direction, 90 is the +Y direction, 
        /// 180 is the -X direction, and 270 is the -Y direction (relative to World Coordinates).
        /// </summary>
        [System.ComponentModel.Description("The angle of the segment about the Z axis, where 0 is the +X direction, 90 is the +Y direction, 180 is the -X direction, and 270 is the -Y direction (relative to World Coordinates).")]
        public double AzimuthAngle
        {
            get { return lateralangle; }
        }

        /// <summary>
        /// Returns the location of the segment in World Coordinates.
        /// </summary>
        [System.ComponentModel.Description("Returns the location of the segment in World Coordinates.")]
        public Vector3 Location
        {
            get
            {
                return new Vector3(dTags["t-X"].Value, dTags["t-Y"].Value, dTags["t-Z"].Value);
            }
        }

        /// <summary>
        /// Returns the parent ViconSubject object.
        /// </summary>
        [System.ComponentModel.Description("Returns the parent ViconSubject object.")]
        public ViconSubject Parent
        {
            get { return subject; }
        }

        /// <summary>
        /// Returns the angle of Pitch (rotation about the X axis).
        /// </summary>
        [System.ComponentModel.Description("Returns the angle of Pitch (rotation about the X axis).")]
        public double PitchAngle
        {
            get
            {
                double angle = (180 * (AngleAxis.X * AngleValue)) / Math.PI;
                if (angle > 180 && angle <= 270) angle -= 360;
                return angle;
            }
        }

        /// <summary>
        /// Returns the angle of Yaw (rotation about the Z axis).
        /// </summary>
        [System.ComponentModel.Description("Returns the angle of Yaw (rotation about the Z axis).")]
        public double YawAngle
        {
            get
            {
                double angle = (180 * (AngleAxis.Z * AngleValue)) / Math.PI;
                if (angle > 180 && angle <= 270) angle -= 360;
                return angle;
            }
        }

        /// <summary>
        /// Returns the angle of Roll (rotation about the Y axis).
        /// </summary>
        [System.ComponentModel.Description("Returns the angle of Roll (rotation about the Y axis).")]
        public double RollAngle
        {
            get
            {
                double angle = (180 * (AngleAxis.Y * AngleValue)) / Math.PI;
                if (angle > 180 && angle <= 270) angle -= 360;
                return angle;
            }
        }

        /// <summary>
        /// Returns the list of ViconMarkers that belong to this segment.
        /// </summary>
        [System.ComponentModel.Description("Returns the list of ViconMarkers that belong to this segment.")]
        public ViconSubject.ViconMarkerSet Markers
        {
            get { return markers; }
        }

        /// <summary>
        /// Returns the point designated as the centre of mass of the segment.
        /// </summary>
        [System.ComponentModel.Description("Returns the point designated as the centre of mass of the segment.")]
        public Vector3 CentreOfMass
        {
            get { return parameters.CentreOfMass; }
        }

        #endregion

        #region Private Methods

        internal void AddTag(ViconTag tag)
        {
            dTags.Add(tag.Label, tag);
        }

        internal void Invalidate()
        {
            isvalid = false;

            if (Invalidated != null)
                Invalidated(this, new EventArgs());
        }

        /// <summary>
        /// Calculates the angles of rotation in 3D and 2D.
        /// </summary>
        internal void FinishUpdate()
        {
            //3D angle
            angleaxis = new Vector3(dTags["a-X"].Value, dTags["a-Y"].Value, dTags["a-Z"].Value);
            this.theta = angleaxis.Magnitude;
            if (this.theta != 0) angleaxis.Normalize();

            //2D angles
            Vector3 vertical = this.markers[0].Location - this.markers[1].Location; //Marker1-Marker2
            Vector3 lateral = new Vector3(vertical.X, vertical.Y, 0); //This vector is lying in the XY plane

            this.inclineangle = ViconSpace.GetAngleDegrees(Math.Asin(vertical.Z / vertical.Magnitude), vertical.Z, true);
            this.lateralangle = ViconSpace.GetAngleDegrees(Math.Asin(lateral.Y / lateral.Magnitude), lateral.X, false);
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Contains statistical information about the segment, derived from its footprint in static calibration.
        /// </summary>
        public class ViconSkeletonSegmentParameters
        {
            /// <summary>
            /// Reflects the lower bound of the point cloud (as a vector magnitude from the segment-fixed coordinate system).
            /// </summary>
            public readonly Vector3 LowerBound;
            /// <summary>
            /// Reflects the upper bound of the point cloud (as a vector magnitude from the segment-fixed coordinate system).
            /// </summary>
            public readonly Vector3 UpperBound;
            /// <summary>
            /// Indicates the context of the segment, such as Left, Right, or Generic.
            /// </summary>
            public readonly string Context;
            /// <summary>
            /// Represents the moment of inertia (in kg*cm^2) in X, Y, and Z planes.
            /// </summary>
            public readonly Vector3 Inertia;
            /// <summary>
            /// Represents the calculated Mass, based on the footprint of the point cloud, in kilograms.
            /// </summary>
            public readonly double Mass;
            /// <summary>
            /// Location of the segment-fixed coordinate system (in local-segment coordinates).
            /// </summary>
            public readonly Vector3 CentreOfMass;

            /// <summary>
            /// Initializes a new set of parameter data with the specified values.
            /// </summary>
            public ViconSkeletonSegmentParameters(Vector3 lower, Vector3 upper, string context, Vector3 inertia, double mass, Vector3 centremass)
            {
                this.LowerBound = lower;
                this.UpperBound = upper;
                this.Context = context;
                this.Inertia = inertia;
                this.Mass = mass;
                this.CentreOfMass = centremass;
            }
        }

        #endregion
    }
}
