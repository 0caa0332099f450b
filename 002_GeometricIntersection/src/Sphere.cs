using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    /// <summary>
    /// A sphere is only a center and a radius. Methods use Position directly, with no inverse
    /// transform.
    /// </summary>
    public class Sphere : IShape3D
	{
		/// <summary>
		/// The radius of the sphere
		/// </summary>
		public float Radius { get; set; }

		/// <summary>
		/// The radius squared
		/// </summary>
		public float RadiusSquared{ get{ return Radius*Radius; } }

		/// <summary>
		/// Gets or sets the position of the center of the sphere
		/// </summary>
		public Vector3 Position{ get; set; }

		/// <summary>
		/// The transformation matrix the shape
		/// </summary>
		public Matrix Transform{
			get{ return Matrix.CreateTranslation (Position); }
			// Only the translation is kept. Rotation and scale in the assigned matrix are dropped,
			// so reading Transform back gives a pure translation.
			set{ Position = value.Translation; }
		}

		public Sphere()
			:this(Vector3.Zero, 0.0f)
		{}

		public Sphere(float radius)
			:this(Vector3.Zero, radius)
		{}

		/// <summary>
		/// Creates a new sphere
		/// </summary>
		/// <param name="pos">The position of the center of the sphere</param>
		/// <param name="radius">The radius</param>
		public Sphere(Vector3 pos, float radius)
		{
			Radius = radius;
			Position = pos;
		}

		/// <summary>
		/// The exact radius of the sphere
		/// </summary>
		/// <returns></returns>
		public float CalculateBoundingRadius()
		{
			return Radius;
		}

		public BoundingSphere ToXnaSphere()
		{
			return new BoundingSphere(Position, Radius);
		}

		/// <summary>
		/// Returns true if the point is strictly inside this sphere.
		/// </summary>
		/// <param name="testPoint"></param>
		/// <returns></returns>
		public bool ContainsPoint(Vector3 testPoint)
		{
			// The comparison is strict: a point exactly on the surface is outside, and a zero
			// radius contains nothing.
			return (testPoint-Position).LengthSquared () < RadiusSquared;
		}


		public float? GetRayIntersectTime(Ray ray)
		{
			return ray.Intersects (ToXnaSphere ());
		}

		public bool Intersects(IShape3D otherShape)
		{
			if (otherShape is Sphere) {
				return Intersections3D.SphereSphere (this, (Sphere)otherShape);
			}
			else if (otherShape is OrientedBox) {
				return Intersections3D.SphereOrientedBox (this, (OrientedBox)otherShape);
			}
			else if (otherShape is Cylinder) {
				return Intersections3D.SphereCylinder (this, (Cylinder)otherShape);
			}
			else if (otherShape is Capsule) {
				return Intersections3D.SphereCapsule (this, (Capsule)otherShape);
			}
			else {
				// Any IShape3D other than these four throws.
				throw new NotImplementedException ();
			}
		}
    }
}
