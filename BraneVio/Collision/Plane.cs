/*
 * Represents a plane as a point on it and a normal, both kept exactly as given with no
 * normalising. Collision queries go to CollisionDetails with this plane first, and Clone copies
 * both vectors into a new Plane.
 */
namespace BraneVio.Collision {
    /// <summary>
    /// An infinite plane through Point, facing along Normal.
    /// </summary>
    public class Plane : ICollidible {
        private Vector3 point;
        private Vector3 normal;

        /// <summary>
        /// Leaves point and normal at the zero vector until they are set.
        /// </summary>
        public Plane() { }
        public Plane(Vector3 point, Vector3 normal) {
            this.point = point;
            this.normal = normal;
        }

        public Vector3 Point {
            get { return point; }
            set { point = value; }
        }

        public Vector3 Normal {
            get { return normal; }
            set { normal = value; }
        }

        public CollisionDetails CollidesWith(ICollidible obj) { return new CollisionDetails(this, obj); }
        public virtual object Clone() { return new Plane(point, normal); }
    }
}
