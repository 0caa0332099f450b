using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
	public static class GeomtricHelper
	{
		/// <summary>
		/// This rotates counterclockwise by an angle in radians. (1,0) rotated by pi/2 gives (0,1).
		/// </summary>
		public static Vector2 Rotate(Vector2 point, float angle)
		{
			return new Vector2 {
				X = point.X * (float)Math.Cos(angle) - point.Y * (float)Math.Sin(angle),
				Y = point.Y * (float)Math.Cos(angle) + point.X * (float)Math.Sin(angle)
			};
		}

		public static void Swap<T>(ref T val1, ref T val2)
		{
			T temp = val1;
			val1 = val2;
			val2 = temp;
		}

		/// <summary>
		/// This will treat the ray as an infinitely long ray
		/// </summary>
		/// <param name="ray"></param>
		/// <param name="plane"></param>
		/// <returns></returns>
		public static float? InfiniteRayPlaneIntersect(Ray ray, Plane plane)
		{
			float denom = Vector3.Dot (ray.Direction, plane.Normal);
			
			// Only an exactly parallel direction is rejected, so nearly parallel rays return very
			// large times.
			if (denom == 0.0f) {
				return null;
			}

			// This solves Dot(n, P + t*d) + D = 0. A ray from the origin along (1,0,0) and a plane
			// with normal (1,0,0) and D -2 give t = 2. A negative t, behind the origin, is
			// returned as well.
			float numer = -(plane.D + Vector3.Dot (ray.Position, plane.Normal));
			return numer / denom;
		}

		/// <summary>
		/// Returns the transformed ray
		/// </summary>
		/// <param name="ray"></param>
		/// <param name="transformation"></param>
		/// <returns></returns>
		public static Ray Transform(Ray ray, Matrix transformation)
		{
			// transform the ray, so the position becomes pos' and the direction becomes dir'

			ray.Position = Vector3.Transform (ray.Position, transformation);
			// TransformNormal leaves translation out, so the point at scalar t on the input ray
			// maps to the point at the same t on the result.
			ray.Direction = Vector3.TransformNormal (ray.Direction, transformation);
			return ray;
		}

		/// <summary>
		/// The swap lets the bounds come in either order: Clamp(5, 3, 1) gives 3.
		/// </summary>
		public static float Clamp(float valueToClamp, float min, float max)
		{
			if (min > max) {
				Swap (ref min, ref max);
			}

			float t = valueToClamp;

			if (t < min) {
				t = min;
			} else if (t > max) {
				t = max;
			}

			return t;
		}

		/// <summary>
		/// Find closest points between two lines.  Will return false if the lines are parallel (or a line has
		/// no length), leaving the outputs unchanged, true if they are not.
		/// </summary>
		/// <param name="ray1"></param>
		/// <param name="ray2"></param>
		public static bool FindClosestPoints(Ray ray1, Ray ray2, ref float line1IntTime, ref float line2IntTime)
		{
			Vector3 line1IntPos = new Vector3();
			Vector3 line2IntPos = new Vector3();

			return FindClosestPoints(ray1.Position, ray1.Position+ray1.Direction, ray2.Position, ray2.Position+ray2.Direction,
				ref line1IntTime, ref line1IntPos, ref line2IntTime, ref line2IntPos);
		}

		/// <summary>
		/// Each time counts from its line's start (0) toward its end (1), and each position is the point at
		/// that time. Parallel lines have no unique solution, so false is returned.
		/// </summary>
		/// <param name="line1Start"></param>
		/// <param name="line1End"></param>
		/// <param name="line2Start"></param>
		/// <param name="line2End"></param>
		/// <param name="line1IntTime"></param>
		/// <param name="line1IntPos"></param>
		/// <param name="line2IntTime"></param>
		/// <param name="line2IntPos"></param>
		/// <returns></returns>
		public static bool FindClosestPoints(Vector3 line1Start, Vector3 line1End, Vector3 line2Start, Vector3 line2End, 
			ref float line1IntTime, ref Vector3 line1IntPos, ref float line2IntTime, ref Vector3 line2IntPos)
		{
			Vector3 ls = line2Start - line1Start;
			Vector3 le = line1Start - line1End;
			Vector3 ll = line2Start - line2End;

			// A zero-length segment has no direction, so false is returned and the ref outputs are
			// left untouched.
			if (le == Vector3.Zero || ll == Vector3.Zero) {
				return false;
			}

			float a = Vector3.Dot (ls, ll);
			float b = Vector3.Dot (ll, le);
			float c = Vector3.Dot (ls, le);
			float d = Vector3.Dot (ll, ll);
			float e = Vector3.Dot (le, le);

			// f is e*d minus b squared, which is the squared length of the cross product of the
			// two directions. It is zero exactly when the lines are parallel.
			float f = e*d - b*b;

			// An f that is near zero against e*d (sin squared of the angle below 1e-6) is treated as
			// parallel, and the outputs stay unchanged.
			if (Math.Abs(f) <= 1e-6f * e * d) {
				return false;
			}

			float g = a*b - c*d;

			line1IntTime = g/f;
			line2IntTime = (a+b*line1IntTime)/d;

			line1IntPos.X = line1Start.X - line1IntTime*le.X;
			line1IntPos.Y = line1Start.Y - line1IntTime*le.Y;
			line1IntPos.Z = line1Start.Z - line1IntTime*le.Z;

			line2IntPos.X = line2Start.X - line2IntTime*ll.X;
			line2IntPos.Y = line2Start.Y - line2IntTime*ll.Y;
			line2IntPos.Z = line2Start.Z - line2IntTime*ll.Z;

			return true;
		}

		/// <summary>
		/// Returns the scalar value to multiply the source by so that it is projected onto the line defined the origin and the projectDest.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="projectDest"></param>
		/// <returns></returns>
		public static float GetProjectionScalar(Vector3 source, Vector3 projectDest)
		{
			float denom = projectDest.LengthSquared ();

			// A zero target vector yields 0 instead of dividing by zero. Projecting (2,2,0) onto
			// (4,0,0) gives 8/16 = 0.5.
			if (denom == 0) {
				return 0;
			}

			return Vector3.Dot (source, projectDest) / denom;
		}

		public static float GetProjectionScalar(Vector2 source, Vector2 projectDest)
		{
			float denom = projectDest.LengthSquared ();

			if (denom == 0) {
				return 0;
			}

			return Vector2.Dot (source, projectDest) / denom;
		}

		/// <summary>
		/// Projects the source onto the desired vector.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="projectDest"></param>
		/// <returns></returns>
		public static Vector3 ProjectOnto(Vector3 source, Vector3 projectDest)
		{
			float scalar = GetProjectionScalar (source, projectDest);

			return projectDest * scalar;
		}

		/// <summary>
		/// Projects the source onto the plane.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="plane"></param>
		/// <returns></returns>
		public static Vector3 ProjectOnto(Vector3 source, Plane plane)
		{
			// Only the normal's direction is used and plane.D is ignored. This removes the normal
			// component of a direction rather than projecting a point.
			float scalar = GetProjectionScalar (source, plane.Normal);
			return source - plane.Normal * scalar;
		}

		/// <summary>
		/// Safe version of the xna plane constructors
		/// </summary>
		/// <param name="point"></param>
		/// <param name="normal"></param>
		/// <returns></returns>
		public static Plane CreatePlaneFromPointNormal(Vector3 point, Vector3 normal)
		{
			// D is chosen so that point satisfies Dot(normal, p) + D = 0. The normal is not
			// normalized here.
			return new Plane(normal, -Vector3.Dot (normal, point));
		}

		/// <summary>
		/// Finds the scalar value of the input ray that is closest to the input point.  This value is the scalar value that
		/// defines the position on the ray that is closest to the point.
		/// </summary>
		/// <param name="ray"></param>
		/// <param name="point"></param>
		/// <returns></returns>
		public static float FindClosestPoint(Ray ray, Vector3 point)
		{
			//vector from ray start position to the point
			Vector3 vecRayStartToPoint = point - ray.Position;

			return GetProjectionScalar (vecRayStartToPoint, ray.Direction);
		}

		
		/// <summary>
		/// Finds the scalar value of the ray that is closest to the plane (in 3D).
		/// </summary>
		/// <param name="ray"></param>
		/// <param name="plane"></param>
		/// <returns></returns>
		public static float FindClosestPoint(Ray ray, Plane plane)
		{
			float state0 = DistanceToPlane (ray.Position, plane);
			float state1 = DistanceToPlane (ray.Position + ray.Direction, plane);

			// A sign change means the plane lies between the two points, so the ray is not
			// parallel and Value holds a number. Otherwise the nearer endpoint is returned, which
			// keeps the result in [0,1]; equal distances give 1.
			if (state0 * state1 < 0.0f) {
				//find the intersection because it exists
				return InfiniteRayPlaneIntersect (ray, plane).Value;
			} else {
				//the intersection does not exist.  Return the point that is closest to the plane:
				if (Math.Abs (state0) < Math.Abs (state1)) {
					return 0;
				} else {
					return 1;
				}
			}
		}

		public static float DistanceToPlane(Vector3 testPoint, Plane plane)
		{
			// This is a signed distance, positive on the normal's side. It is scaled by the
			// normal's length unless the normal is a unit vector.
			return Vector3.Dot(plane.Normal, testPoint) + plane.D;
		}

		/// <summary>
		/// Returns a vector that is orthogonal to the input vector
		/// </summary>
		/// <param name="normalVector"></param>
		/// <returns></returns>
		public static Vector3 GetRandomOrthoVector(Vector3 normalVector)
		{
			// (y-z, z-x, x-y) dotted with (x,y,z) is always zero; for example, (0,1,0) gives
			// (1,0,-1). The result vanishes only when all three components are equal.
			Vector3 ortho = new Vector3 (
				                normalVector.Y - normalVector.Z,
				                normalVector.Z - normalVector.X,
				                normalVector.X - normalVector.Y);

			if (ortho == Vector3.Zero) {
				//the normal vector is the same in all directions! Choose another tactic
				Vector3 randomVec = new Vector3 (1.0f, 2.0f, 3.0f);
				// The fallbacks cross the input with other vectors. A zero input still comes back
				// as zero after every attempt.
				ortho = Vector3.Cross (normalVector, randomVec);

				//do a test for numerical issues
				float denom = Vector3.Dot (normalVector, ortho);
				if (denom != 0.0f || ortho.Equals (Vector3.Zero)) {
					randomVec = new Vector3 (-normalVector.X, -normalVector.Y, normalVector.Z);
					ortho = Vector3.Cross (normalVector, randomVec);

					denom = Vector3.Dot (normalVector, ortho);
					if (denom != 0.0f || ortho.Equals (Vector3.Zero)) {
						//don't test it again... we've tried three times. 
						randomVec = new Vector3 (normalVector.X, normalVector.Y, -normalVector.Z);
						ortho = Vector3.Cross (normalVector, randomVec);
					}
				}
			}

			return ortho;
		}
		}
}
