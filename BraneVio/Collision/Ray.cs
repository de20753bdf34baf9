/*
 * Represents a ray as an origin and a direction, both stored exactly as given; PointingRay derives
 * from it and scales the direction to unit length. Collision queries go to CollisionDetails with
 * the ray first, and Clone copies both vectors.
 */
namespace BraneVio.Collision {
    /// <summary>
    /// A half-line starting at Origin and running along Direction.
    /// </summary>
    public class Ray : ICollidible {
        private Vector3 origin;
        private Vector3 direction;

        public Ray() { }
        public Ray(Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 Origin {
            get { return origin; }
            set { origin = value; }
        }

        public Vector3 Direction {
            get { return direction; }
            set { direction = value; }
        }

        public CollisionDetails CollidesWith(ICollidible obj) { return new CollisionDetails(this, obj); }
        public object Clone() { return new Ray(origin, direction); }
    }
}
