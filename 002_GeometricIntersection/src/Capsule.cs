/*
 * Models a capsule as a spine segment (start Position plus Direction to the end) swept by Radius,
 * and places it in the world with the Transform matrix. The spine is pulled in by Radius at each
 * end to make the cylinder spine, and the ends of that spine are the centres of the two end
 * spheres. The Transformed properties apply Transform to these local parts for world-space tests.
 * ContainsPoint and GetRayIntersectTime work the other way, moving their input into local space
 * with the inverse of Transform. Intersects passes each pair on to Intersections3D.
 */
using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public class Capsule : IShape3D
    {
        /// <summary>
        /// Unit-length copy of the spine direction, kept in step by the Spine setter and used to
        /// step Radius along the spine.
        /// </summary>
        private Vector3 _normalizedSpineDirection;
        private Ray _spine;
        public Ray Spine
        {
            get 
            {
                return _spine;
            }
            set
            {
                _spine = value;
                var length = _spine.Direction.Length();
                // A zero-length spine leaves the cached direction at zero instead of dividing by
                // zero, so the cylinder spine then equals the spine.
                if (length == 0)
                {
                    _normalizedSpineDirection = Vector3.Zero;
                }
                else
                {
                    _normalizedSpineDirection = _spine.Direction * (1 / length);
                }
            }
        }

        public Ray TransformedSpine
        {
            get 
            {
                return GeomtricHelper.Transform(_spine, Transform);
            }
        }

        public Ray CylinderSpine
        {
            get
            {
                var ray = new Ray();
                // Moves the start in by Radius and shortens the direction by twice Radius.
                // Example: a spine from (0,0,0) along (0,10,0) with Radius 2 gives a cylinder
                // spine from (0,2,0) along (0,6,0), and end spheres at y 2 and 8 reach back out to
                // y 0 and 10.
                ray.Position = Spine.Position + _normalizedSpineDirection * Radius;
                ray.Direction = Spine.Direction - ((_normalizedSpineDirection * Radius) * 2.0f);
                return ray;
            }
        }

        public Ray TransformedCylinderSpine
        {
            get 
            { 
                var ray = new Ray();
                ray.Position = Spine.Position + _normalizedSpineDirection * Radius;
                ray.Direction = Spine.Direction - ((_normalizedSpineDirection * Radius) * 2.0f);

                return GeomtricHelper.Transform(ray, Transform);
            }
        }

        public Sphere StartSphere
        {
            get
            {
                return new Sphere(CylinderSpine.Position, Radius);
            }
        }

        public Sphere EndSphere
        {
            get
            {
                return new Sphere(CylinderSpine.Position + CylinderSpine.Direction, Radius);
            }
        }

        public Sphere TransformedStartSphere
        {
            get
            {
                // Only the centre moves with Transform; the radius is used as is.
                return new Sphere(TransformedCylinderSpine.Position, Radius);
            }
        }

        public Sphere TransformedEndSphere
        {
            get
            {
                return new Sphere(TransformedCylinderSpine.Position + TransformedCylinderSpine.Direction, Radius);
            }
        }

        public Cylinder CylinderBody
        {
            get
            {
                return new Cylinder(CylinderSpine, Radius);
            }
        }

        public Cylinder TransformedCylinderBody
        {
            get
            {
                return new Cylinder(TransformedCylinderSpine, Radius);
            }
        }

        public float Radius { get; set; }
        public float RadiusSquared { get { return Radius * Radius; } }
        
        public Matrix Transform { get; set; }

        public Capsule()
            : this(new Ray(), 0)
        {

        }

        public Capsule(Vector3 startPt, Vector3 endPt, float radius)
            : this(new Ray(startPt, endPt - startPt), radius)
        {

        }

        public Capsule(Ray spine, float radius)
        {
            Spine = spine;
            Radius = radius;
            Transform = Matrix.Identity;
        }

        /// <summary>
        /// Builds a spine centred on the local origin along Y, running from -height/2 to +height/2.
        /// </summary>
        public Capsule(float height, float radius)
            : this(new Ray(new Vector3(0, -height / 2.0f, 0), new Vector3(0, height, 0)), radius)
        {

        }

        /// <summary>
        /// For Culling. Find the longest Radius of the spine end points in local space, plus the capsule's Radius
        /// </summary>
        public float CalculateBoundingRadius()
        {
            var furthestEndPoint = Spine.Position;
            // Takes the spine end farther from the local origin. The end spheres sit inside the
            // spine ends, so adding Radius covers the whole capsule.
            if ((Spine.Position + Spine.Direction).LengthSquared() > furthestEndPoint.LengthSquared())
                furthestEndPoint = Spine.Position + Spine.Direction;
            return furthestEndPoint.Length() + Radius;
        }

        public bool ContainsPoint(Vector3 testPoint)
        {
            // The point is brought into local space so the untransformed parts can be tested, and
            // the sphere checks run before the cylinder check.
            testPoint = Vector3.Transform(testPoint, Matrix.Invert(Transform));
            if (StartSphere.ContainsPoint(testPoint) || EndSphere.ContainsPoint(testPoint))
                return true;
            return CylinderBody.ContainsPoint(testPoint);
        }

        public float? GetRayIntersectTime(Ray ray)
        {
            ray = GeomtricHelper.Transform(ray, Matrix.Invert(Transform));

            // Each part reports a hit time or null. The result is the smallest non-null time, or
            // null when all three miss.
            var interS = ray.Intersects(StartSphere.ToXnaSphere());
            var interE = ray.Intersects(EndSphere.ToXnaSphere());
            var interC = CylinderBody.GetRayIntersectTime(ray);
            var result = interS;

            if (interE != null)
            {
                if (result != null)
                    result = Math.Min(result.Value, interE.Value);
                else
                    result = interE;
            }
            if (interC != null)
            {
                if (result != null)
                    result = Math.Min(result.Value, interC.Value);
                else
                    result = interC;
            }
            return result;

        }

        public bool Intersects(IShape3D otherShape)
        {
            // Dispatches on the runtime type of the other shape, and any type not listed throws
            // NotImplementedException.
            if (otherShape is Sphere)
                return Intersections3D.SphereCapsule((Sphere)otherShape, this);
            else if (otherShape is OrientedBox)
                return Intersections3D.OrientedBoxCapsule((OrientedBox)otherShape, this);
            else if (otherShape is Cylinder)
                return Intersections3D.CylinderCapsule((Cylinder)otherShape, this);
            else if (otherShape is Capsule)
                return Intersections3D.CapsuleCapsule(this, (Capsule)otherShape);
            else
                throw new NotImplementedException();
        }
    }
}
