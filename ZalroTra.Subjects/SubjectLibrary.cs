/*
 * Defines four tracked objects, each turning its named markers into a centre of mass, a mass
 * marker, pointing rays and a collision sphere. OnSubjectAdded registers every named ray on a
 * segment and creates the sphere. The update hooks then overwrite those rays and resize that
 * sphere from current marker locations. SetPointingRay uses the names registered in
 * OnSubjectAdded, and the collision hooks cast the field created there to Sphere.
 */
using BraneVio;
using BraneVio.Space;
using BraneVio.Collision;
namespace ZalroTra.Subjects
{
    public class MagnifyGlass : TrackedSubject
    {
        public MagnifyGlass(string subjectname) : base(subjectname) { }
        public override Vector3 CentreOfMass
        {
            // Midpoint of the two side markers: LeftSide (0,0,0) and RightSide (10,0,0) give
            // (5,0,0).
            get { return this.Markers["LeftSide"].Location + (this.Markers["RightSide"].Location - this.Markers["LeftSide"].Location) / 2.0; }
        }
        public override ViconMarker MassMarker
        {
            get { return this.ViconSubject.Markers["LeftSide"]; }
        }
        protected override void OnSubjectAdded()
        {
            this.AddPointingRay("Default", this.Segments["Lens"], 20.0);
            this.AddPointingRay("Backpoint", this.Segments["Lens"], 20.0);
            this.collisionvolume = new Sphere();
        }
        protected override void OnUpdatePointingVectors()
        {
            // Both rays lie on the LeftSide–RightSide line and face opposite ways. With the
            // example points, Default starts at (0,0,0) pointing (-10,0,0), and Backpoint starts
            // at (10,0,0) pointing (10,0,0).
            this.SetPointingRay("Default", this.Markers["LeftSide"].Location, this.Markers["LeftSide"].Location - this.Markers["RightSide"].Location);
            this.SetPointingRay("Backpoint", this.Markers["RightSide"].Location, this.Markers["RightSide"].Location - this.Markers["LeftSide"].Location);
        }
        /// <summary>
        /// The sphere is centred on the side-marker midpoint, and its radius is the distance from
        /// there to Top.
        /// </summary>
        protected override void OnUpdateCollisionVolume()
        {
            (this.collisionvolume as Sphere).Set(this.CentreOfMass, (CentreOfMass - this.Markers["Top"].Location).Magnitude);
        }
    }

    public class Pencil : TrackedSubject
    {
        public Pencil(string subjectname) : base(subjectname) { }
        public override Vector3 CentreOfMass
        {
            // Midpoint of Tip and Butt, computed as Tip plus half the Tip-to-Butt offset.
            get { return this.Markers["Tip"].Location + (this.Markers["Butt"].Location - this.Markers["Tip"].Location) / 2.0; }
        }
        public override ViconMarker MassMarker
        {
            get { return this.ViconSubject.Markers["Top"]; }
        }
        protected override void OnSubjectAdded()
        {
            this.AddPointingRay("Default", this.Segments["Shaft"], 20.0);
            this.AddPointingRay("Backpoint", this.Segments["Shaft"], 20.0);
            this.collisionvolume = new Sphere();
        }
        protected override void OnUpdatePointingVectors()
        {
            // Default leaves Tip heading away from Butt, and Backpoint leaves Butt heading away
            // from Tip.
            this.SetPointingRay("Default", this.Markers["Tip"].Location, this.Markers["Tip"].Location - this.Markers["Butt"].Location);
            this.SetPointingRay("Backpoint", this.Markers["Butt"].Location, this.Markers["Butt"].Location - this.Markers["Tip"].Location);
        }
        /// <summary>
        /// The sphere is centred on Top rather than on CentreOfMass, and its radius reaches Tip.
        /// </summary>
        protected override void OnUpdateCollisionVolume()
        {
            (this.collisionvolume as Sphere).Set(this.Markers["Top"].Location, (this.Markers["Tip"].Location - this.Markers["Top"].Location).Magnitude);
        }
    }

    public class CalibrationWand : TrackedSubject
    {
        public CalibrationWand(string subjectname) : base(subjectname) { }
        public override Vector3 CentreOfMass
        {
            // Uses MarkerE's location directly, so it matches MassMarker.
            get { return this.Markers["MarkerE"].Location; }
        }
        public override ViconMarker MassMarker
        {
            get { return this.Markers["MarkerE"]; }
        }
        protected override void OnSubjectAdded()
        {
            this.AddPointingRay("Default", this.Segments["Root"], 80.0);
            // Three rays share the Root segment, and Backpoint gets 340.0 where the other two get
            // 80.0.
            this.AddPointingRay("Backpoint", this.Segments["Root"], 340.0);
            this.AddPointingRay("Sidepoint", this.Segments["Root"], 80.0);
            this.collisionvolume = new Sphere();
        }
        protected override void OnUpdatePointingVectors()
        {
            // Default follows D→B, Backpoint follows B→E and Sidepoint follows B→A, each starting
            // at the later marker of its pair.
            this.SetPointingRay("Default", this.Markers["MarkerB"].Location, this.Markers["MarkerB"].Location - this.Markers["MarkerD"].Location);
            this.SetPointingRay("Backpoint", this.Markers["MarkerE"].Location, this.Markers["MarkerE"].Location - this.Markers["MarkerB"].Location);
            this.SetPointingRay("Sidepoint", this.Markers["MarkerA"].Location, this.Markers["MarkerA"].Location - this.Markers["MarkerB"].Location);
        }
        /// <summary>
        /// The sphere is centred on MarkerD, and its radius is the distance from MarkerD to
        /// MarkerA.
        /// </summary>
        protected override void OnUpdateCollisionVolume()
        {
            (this.collisionvolume as Sphere).Set(this.Markers["MarkerD"].Location, (this.Markers["MarkerA"].Location - this.Markers["MarkerD"].Location).Magnitude);
        }
    }

    public class JagerHat : TrackedSubject
    {
        public JagerHat(string subjectname) : base(subjectname) { }
        public override Vector3 CentreOfMass
        {
            get { return this.Markers["BrimBase"].Location; }
        }
        public override ViconMarker MassMarker
        {
            get { return this.Markers["BrimBase"]; }
        }
        protected override void OnSubjectAdded()
        {
            // Only Default is registered, so OnUpdatePointingVectors sets only that name.
            this.AddPointingRay("Default", this.ViconSubject.Segments["Forehead"], 20.0);            
            this.collisionvolume = new Sphere();
        }
        protected override void OnUpdatePointingVectors()
        {
            this.SetPointingRay("Default", this.Markers["BrimBase"].Location, this.Markers["BrimTip"].Location - this.Markers["BrimBase"].Location);
        }
        protected override void OnUpdateCollisionVolume()
        {
            // Reflects BrimTip through BrimBase: BrimBase (0,0,0) and BrimTip (3,0,0) give centre
            // (-3,0,0). The radius is then 6, so the sphere's surface passes through BrimTip.
            Vector3 centre = this.Markers["BrimBase"].Location + this.Markers["BrimBase"].Location - this.Markers["BrimTip"].Location;
            (this.collisionvolume as Sphere).Set(centre, (centre-this.Markers["BrimTip"].Location).Magnitude);
        }
    }
}
