/*
 * Represents a sphere as a centre and a radius that change together only through Set, which the
 * constructor also uses. The parameterless form gives a zero-radius sphere at the origin.
 * Collision queries go to CollisionDetails with the sphere first.
 */
namespace BraneVio.Collision {
    /// <summary>
    /// A sphere around Centroid; TrackedSubject uses it as the default collision volume.
    /// </summary>
    public class Sphere : ICollidible {
        private Vector3 centroid;
        private double radius = 0;

        public Sphere() { }
        public Sphere(Vector3 centroid, double radius) { Set(centroid, radius); }

        public Vector3 Centroid {
            get { return centroid; }
        }

        public double Radius {
            get { return radius; }
        }

        public void Set(Vector3 centroid, double radius) {
            this.centroid = centroid;
            this.radius = radius;
        }

        public CollisionDetails CollidesWith(ICollidible obj) { return new CollisionDetails(this, obj); }
        public object Clone() { return new Sphere(centroid, radius); }
    }
}
