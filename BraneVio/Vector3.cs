/*
 * A value type holding three doubles, with vector arithmetic, dot and cross products, and exact
 * componentwise equality. Because it is copied on assignment, Normalize changes only the copy it
 * is called on, so callers normalise a local and then assign it back. Clone returns the boxed
 * value itself.
 */
using System;
using BraneVio.Collision;

namespace BraneVio
{
    /// <summary>
    /// A point or direction in 3D space, in millimetres when it is a world location.
    /// </summary>
    public struct Vector3 : ICollidible
    {
        /// <summary>
        /// Chains to this() so the auto-properties can be assigned in a struct constructor.
        /// </summary>
        public Vector3(double x, double y, double z) : this() { X = x; Y = y; Z = z; }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        [System.ComponentModel.Description("The length of the vector.")]
        public double Magnitude
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        /// <summary>
        /// Scales the vector to unit length.
        /// </summary>
        public void Normalize()
        {
            double m = Magnitude;
            // A zero vector divides by zero and becomes NaN in every component; PointingRay.Set
            // checks Magnitude first for this reason.
            X /= m; Y /= m; Z /= m;
        }

        public double Distance(Vector3 v) { return (this - v).Magnitude; }
        public double DotProduct(Vector3 v) { return X * v.X + Y * v.Y + Z * v.Z; }
        /// <summary>
        /// Right-handed: (1,0,0) × (0,1,0) = (0,0,1).
        /// </summary>
        public Vector3 CrossProduct(Vector3 v) { return new Vector3(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, double d) { return new Vector3(a.X * d, a.Y * d, a.Z * d); }
        public static Vector3 operator *(double d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, double d) { return new Vector3(a.X / d, a.Y / d, a.Z / d); }
        /// <summary>
        /// Exact comparison with no tolerance; a vector with a NaN component is unequal to itself
        /// here.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object obj) { return (obj is Vector3) && ((Vector3)obj) == this; }
        /// <summary>
        /// XOR of the component hashes, so vectors with swapped components, such as (1,2,3) and
        /// (2,1,3), hash the same.
        /// </summary>
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }

        public CollisionDetails CollidesWith(ICollidible obj) { return new CollisionDetails(this, obj); }
        public object Clone() { return this; }
    }
}
