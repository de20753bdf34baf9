/*
 * Decides, once at construction, whether two shapes touch and records the outcome: a hit flag, a
 * distance value, an intersection point and a nearest point. The shapes can be points, rays,
 * planes or spheres. The constructor checks the runtime types of both arguments and sends the pair
 * to one private DetectCollision overload. It swaps the argument order where needed, so each
 * unordered pair of types has a single overload. Each overload writes only the fields it computes,
 * and the rest keep their starting values. What distance means depends on the pair: a Euclidean
 * length, a parameter along a ray, or a signed offset from a plane.
 */
using System;
using BraneVio.Space;
using BraneVio.Collision;

namespace BraneVio.Collision {
    public class CollisionDetails {
        private ICollidible obj1 = null;
        private ICollidible obj2 = null;

        
        /// <summary>
        /// These start as false, NaN and default vectors, and an overload that returns early or
        /// skips a field leaves them that way. So distance stays NaN for parallel rays, for a ray
        /// parallel to a plane, and for two planes.
        /// </summary>
        public bool collides = false;
        public double distance = double.NaN;
        public Vector3 intersectpoint = new Vector3();
        public Vector3 nearestpoint = new Vector3();

        //constructors
        public CollisionDetails(ICollidible obj1, ICollidible obj2) {
            this.obj1 = obj1;
            this.obj2 = obj2;

            // Mixed pairs are reordered so that the type earlier in the order Vector3, Ray, Plane,
            // Sphere comes first; a Sphere with a Ray and a Ray with a Sphere therefore give
            // identical results. A null obj1 fails every is test and reaches the last else, where
            // GetType throws NullReferenceException; a null obj2 does the same in an inner else.
            if(obj1 is Vector3) {
                if(obj2 is Vector3) this.DetectCollision((Vector3)obj1, (Vector3)obj2);
                else if(obj2 is Ray) this.DetectCollision((Vector3)obj1, (Ray)obj2);
                else if(obj2 is Plane) this.DetectCollision((Vector3)obj1, (Plane)obj2);
                else if(obj2 is Sphere) this.DetectCollision((Vector3)obj1, (Sphere)obj2);
                else throw new Exception("Vector3 does not know how to find collision with " + obj2.GetType().ToString() + ".");
            }

            else if(obj1 is Ray) {
                if(obj2 is Vector3) this.DetectCollision((Vector3)obj2, (Ray)obj1);
                else if(obj2 is Ray) this.DetectCollision((Ray)obj1, (Ray)obj2);
                else if(obj2 is Plane) this.DetectCollision((Ray)obj1, (Plane)obj2);
                else if(obj2 is Sphere) this.DetectCollision((Ray)obj1, (Sphere)obj2);
                else throw new Exception("Ray does not know how to find collision with " + obj2.GetType().ToString() + ".");
            }

            else if(obj1 is Plane) {
                if(obj2 is Vector3) this.DetectCollision((Vector3)obj2, (Plane)obj1);
                else if(obj2 is Ray) this.DetectCollision((Ray)obj2, (Plane)obj1);
                else if(obj2 is Plane) this.DetectCollision((Plane)obj1, (Plane)obj2);
                else if(obj2 is Sphere) this.DetectCollision((Plane)obj1, (Sphere)obj2);
                else throw new Exception("Plane does not know how to find collision with " + obj2.GetType().ToString() + ".");
            }

            else if(obj1 is Sphere) {
                if(obj2 is Vector3) this.DetectCollision((Vector3)obj2, (Sphere)obj1);
                else if(obj2 is Ray) this.DetectCollision((Ray)obj2, (Sphere)obj1);
                else if(obj2 is Plane) this.DetectCollision((Plane)obj2, (Sphere)obj1);
                else if(obj2 is Sphere) this.DetectCollision((Sphere)obj1, (Sphere)obj2);
                else throw new Exception("Sphere does not know how to find collision with " + obj2.GetType().ToString() + ".");                
            }
            else {
                throw new Exception(obj1.GetType().ToString() + " does not know how to find collision.");
            }
        }

        /// <summary>
        /// These getters only return the public fields filled in by the constructor, so the results
        /// never change unless someone assigns those fields directly.
        /// </summary>
        [System.ComponentModel.Description("Returns true if a collision occurs, false if not.")]
        public bool Collides {
            get { return this.collides; }
        }

        [System.ComponentModel.Description("The distance between two collidible objects, when applicable.")]
        public double Distance {
            get { return this.distance; }
        }

        [System.ComponentModel.Description("The point of intersection between collidible objects, when applicable.")]
        public Vector3 IntersectPoint {
            get { return this.intersectpoint; }
        }

        [System.ComponentModel.Description("The nearest point of intersection between collidible objects, when applicable.")]
        public Vector3 NearestPoint {
            get { return this.nearestpoint; }
        }

        private void DetectCollision(Vector3 vec1, Vector3 vec2) {
            // Equality is exact, so two points that differ by any rounding do not collide. The
            // distance is still computed, and nearestpoint is always vec1.
            this.collides = (vec1 == vec2);
            this.distance = vec1.Distance(vec2);
            this.nearestpoint = vec1;
            if(this.collides) this.intersectpoint = vec1;
        }

        private void DetectCollision(Vector3 vec, Ray ray) {
            // The point is projected onto the ray's line and clamped to t >= 0, so points behind
            // the origin map to the origin. With origin (0,0,0) and direction (1,0,0), the point
            // (2,3,0) gives t = 2, nearest (2,0,0) and distance 3. The point (-2,3,0) clamps to t
            // = 0, giving distance sqrt(13).
            double t = Math.Max(0, (vec - ray.Origin).DotProduct(ray.Direction) / ray.Direction.DotProduct(ray.Direction));
            this.nearestpoint = ray.Origin + (ray.Direction * t);
            this.distance = this.nearestpoint.Distance(vec);
            // A hit needs an exact zero distance, which floating-point projections rarely produce
            // off the ray's own axis.
            this.collides = (this.distance == 0);
            if(this.collides) this.intersectpoint = vec;
        }

        private void DetectCollision(Vector3 vec, Plane plane) {
            // The code takes coord.Z as the signed offset from the plane, with Z = 0 lying on it,
            // so distance can be negative on one side.
            Vector3 coord = ViconSpace.WorldToPlane(vec, plane);
            this.distance = coord.Z;
            this.collides = coord.Z == 0;
            // Setting Z to zero and mapping back to world space gives the foot of the
            // perpendicular from vec to the plane.
            this.nearestpoint = ViconSpace.PlaneToWorld(plane, new Vector3(coord.X, coord.Y, 0));
            if(this.collides) this.intersectpoint = vec;
        }

        private void DetectCollision(Vector3 vec, Sphere sphere) {
            this.distance = sphere.Centroid.Distance(vec);
            // A point exactly on the surface counts as colliding. nearestpoint is the point
            // itself, not a point on the sphere.
            this.collides = (this.distance <= sphere.Radius);
            this.nearestpoint = vec;
            if(this.collides) this.intersectpoint = vec;
        }

        private void DetectCollision(Ray ray1, Ray ray2) {
            // n is perpendicular to both directions. Its zero magnitude below marks parallel or
            // degenerate directions, where no unique closest pair exists.
            Vector3 n0 = ray2.Origin - ray1.Origin;
            Vector3 n = ray1.Direction.CrossProduct(ray2.Direction);
            double n2 = n.Magnitude;

            if(n2 == 0) {
                this.collides = false;
                return;
            }

            double[,] column = new double[3, 3];
            column[0, 0] = n0.X;
            column[0, 1] = n0.Y;
            column[0, 2] = n0.Z;
            column[1, 0] = ray2.Direction.X;
            column[1, 1] = ray2.Direction.Y;
            column[1, 2] = ray2.Direction.Z;
            column[2, 0] = n.X;
            column[2, 1] = n.Y;
            column[2, 2] = n.Z;
            MathNet.Numerics.LinearAlgebra.Matrix A = new MathNet.Numerics.LinearAlgebra.Matrix(column);

            // Since n2 is |n|, squaring it gives the |n|² denominator. t1 and t2 are the line
            // parameters of the closest points on each line, and neither is clamped to t >= 0.
            double t1 = A.Determinant() / ((n2) * (n2));

            column = new double[3, 3];
            column[0, 0] = n0.X;
            column[0, 1] = n0.Y;
            column[0, 2] = n0.Z;
            column[1, 0] = ray1.Direction.X;
            column[1, 1] = ray1.Direction.Y;
            column[1, 2] = ray1.Direction.Z;
            column[2, 0] = n.X;
            column[2, 1] = n.Y;
            column[2, 2] = n.Z;
            MathNet.Numerics.LinearAlgebra.Matrix B = new MathNet.Numerics.LinearAlgebra.Matrix(column);

            double t2 = B.Determinant() / ((n2) * (n2));

            Vector3 vecR1 = ray1.Origin + (ray1.Direction * t1);
            Vector3 vecR2 = ray2.Origin + (ray2.Direction * t2);

            // The closest points must be exactly equal to count as a hit. distance holds t1, a
            // parameter along ray1 rather than the gap between the rays.
            this.collides = vecR1.Equals(vecR2);
            this.distance = t1;
            this.nearestpoint = vecR1;
            if(this.collides) this.intersectpoint = vecR1;
        }

        private void DetectCollision(Ray ray, Plane plane) {
            // Working through the signs, t = (plane.Point - Origin)·Normal / (Direction·Normal). A
            // zero denominator means the ray runs parallel to the plane, and nearestpoint stays at
            // the origin.
            Vector3 inverse_n = plane.Normal * -1;
            this.nearestpoint = ray.Origin;
            double denom = ray.Direction.DotProduct(inverse_n);

            if(denom == 0) {
                this.collides = false;
                return;
            }

            double num = (-1) * ((ray.Origin.DotProduct(inverse_n)) - inverse_n.DotProduct(plane.Point));
            double t = num / denom;
            // Only hits strictly ahead of the origin count. intersectpoint is filled even when t
            // <= 0 (a crossing behind the ray), but nearestpoint moves to it only on a hit.
            this.collides = (t > 0);
            this.distance = t;
            this.intersectpoint = new Vector3(ray.Origin.X + (ray.Direction.X * t), ray.Origin.Y + (ray.Direction.Y * t), ray.Origin.Z + (ray.Direction.Z * t));
            if(this.collides) this.nearestpoint = this.intersectpoint;
                }

        private void DetectCollision(Ray ray, Sphere sphere) {
            double A = Math.Pow(ray.Direction.X, 2) + Math.Pow(ray.Direction.Y, 2) + Math.Pow(ray.Direction.Z, 2);
            double B = 2 * ((ray.Direction.X * (ray.Origin.X - sphere.Centroid.X)) + (ray.Direction.Y * (ray.Origin.Y - sphere.Centroid.Y)) + (ray.Direction.Z * (ray.Origin.Z - sphere.Centroid.Z)));
            double C = Math.Pow(ray.Origin.X - sphere.Centroid.X, 2) + Math.Pow(ray.Origin.Y - sphere.Centroid.Y, 2) + Math.Pow(ray.Origin.Z - sphere.Centroid.Z, 2) - Math.Pow(sphere.Radius, 2);
            // When the discriminant is negative, Math.Pow of a negative base to 0.5 returns NaN.
            // NaN >= 0 is false, so a miss leaves distance and both points untouched.
            double t = Math.Pow((B * B) - (4 * C), 0.5);
            this.collides = (t >= 0);
            if(collides) {
                // The smaller root is the first crossing along the ray; it is negative when that
                // crossing lies behind the origin.
                this.distance = Math.Min(((-1) * B + t) / 2, ((-1) * B - t) / 2);
                this.intersectpoint = new Vector3(ray.Origin.X + (ray.Direction.X * distance), ray.Origin.Y + (ray.Direction.Y * distance), ray.Origin.Z + (ray.Direction.Z * distance));
                this.nearestpoint = this.intersectpoint;
                    }
                }

        private void DetectCollision(Plane plane1, Plane plane2) {
            // Only non-parallel normals count as colliding. Distance and both points are never set
            // here.
            this.collides = (plane1.Normal.CrossProduct(plane2.Normal).Magnitude != 0);
        }

        private void DetectCollision(Plane plane, Sphere sphere) {
            Vector3 coord = ViconSpace.WorldToPlane(sphere.Centroid, plane);
            // The sphere touches the plane when its centre's offset is within the radius,
            // including exactly at the radius. distance keeps the sign of that offset.
            this.collides = Math.Abs(coord.Z) <= sphere.Radius;
            this.distance = coord.Z;
            this.intersectpoint = ViconSpace.PlaneToWorld(plane, new Vector3(coord.X, coord.Y, 0));
            // On a miss, nearestpoint is the sphere surface point closest to the plane. With Z = 5
            // and radius 2, it lies at plane-frame Z = 3.
            if(this.collides) this.nearestpoint = this.intersectpoint;
            else this.nearestpoint = ViconSpace.PlaneToWorld(plane, new Vector3(coord.X, coord.Y, coord.Z - Math.Sign(coord.Z) * sphere.Radius));
        }

        private void DetectCollision(Sphere sphere1, Sphere sphere2) {         
            // distance is between centres, not between surfaces. With radii 1 and 2 and centres 3
            // apart, the spheres just touch and count as colliding.
            this.distance = (sphere1.Centroid - sphere2.Centroid).Magnitude;
            this.collides = distance <= sphere1.Radius + sphere2.Radius;
        }
    }
}
