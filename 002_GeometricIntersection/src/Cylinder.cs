using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
	/// <summary>
	/// A finite cylinder around the segment from Spine.Position to Spine.Position +
	/// Spine.Direction, placed in the world by Transform. Spine, Radius, StartPoint and EndPoint
	/// are all in cylinder space.
	/// </summary>
	public class Cylinder : IShape3D
	{
		/// <summary>
		/// The origin point of the ray, and the direction the ray points which defines the length.
		/// </summary>
		public Ray Spine{ get; set; }

		/// <summary>
		/// The spine after being transformed by the <see cref="Transform"/>
		/// </summary>
		/// <value>The transformed spine.</value>
		public Ray TransformedSpine{ get {return GeomtricHelper.Transform(Spine, Transform); } }

		/// <summary>
		/// The closed radius from the <see cref="Spine"/>
		/// </summary>
		public float Radius{ get; set; }

		public float RadiusSquared{ get{ return Radius*Radius; } }

		/// <summary>
		/// The position of the <see cref="Spine"/> start point
		/// </summary>
		/// <value>The start point.</value>
		public Vector3 StartPoint{ get{ return Spine.Position; } }

		/// <summary>
		/// The position of the <see cref="Spine"/> end point
		/// </summary>
		/// <value>The end point.</value>
		public Vector3 EndPoint{ get{ return Spine.Position + Spine.Direction; } }

		/// <summary>
		/// The transformation matrix applied to the shape
		/// </summary>
		public Matrix Transform{ get; set; }

		/// <summary>
		/// The default spine has a zero direction, so anything that divides by or normalizes
		/// Spine.Direction gives NaN until a real spine is set.
		/// </summary>
		public Cylinder ()
			: this(default(Ray), 0.0f)
		{
		}

		/// <summary>
		/// Constructs the cylinder around the line segment (<paramref name="startPt"/>, <paramref name="endPt"/>).
		/// </summary>
		public Cylinder (Vector3 startPt, Vector3 endPt, float radius)
			: this(new Ray(startPt, endPt-startPt), radius)
		{}

		/// <summary>
		/// Constructs the cylinder around the ray as a spine
		/// </summary>
		/// <param name="spine"></param>
		/// <param name="radius"></param>
		public Cylinder (Ray spine, float radius)
		{
			Spine = spine;
			Radius = radius;
			Transform = Matrix.Identity;
		}

		/// <summary>
		/// Constructs the cylinder around the world y axis.
		/// </summary>
		/// <param name="height">The height of the cylinder - [-height/2,height/2] from the origin</param>
		/// <param name="radius">The radius</param>
		public Cylinder(float height, float radius)
			: this(new Ray(new Vector3(0.0f, -height/2.0f, 0), new Vector3( 0.0f, height, 0.0f )), radius)
		{
		}

		/// <summary>
		/// Approximates the bounding radius of the shape.
		/// </summary>
		/// <returns></returns>
		public float CalculateBoundingRadius()
		{
			// For Cylinder(2, 1), the start (0,-1,0) is kept because the end is not strictly
			// farther. The radius offset is (0.707,0,-0.707), giving a length of about 1.414.
			Vector3 furthestEndPoint = StartPoint;

			if (EndPoint.LengthSquared () > furthestEndPoint.LengthSquared ()) {
				furthestEndPoint = EndPoint;
			}

			// The offset points from the spine line away from the origin. When the spine line passes
			// through the origin any orthogonal direction will do; a zero spine direction yields a
			// zero vector there, and Normalize then produces NaN.
			Vector3 rimOffset = furthestEndPoint - GeomtricHelper.ProjectOnto (furthestEndPoint, Spine.Direction);
			if (rimOffset == Vector3.Zero) {
				rimOffset = GeomtricHelper.GetRandomOrthoVector (Spine.Direction);
			}

			rimOffset.Normalize ();
			rimOffset *= Radius;

			//this gives the farthest point on the rim of the farther cap, in cylinder space.
			furthestEndPoint += rimOffset;

			return furthestEndPoint.Length ();
		}

		/// <summary>
		/// Finds the closest point on the cylinder to the testpoint
		/// </summary>
		/// <param name="testPoint"></param>
		/// <returns></returns>
		public Vector3 FindClosestPoint(Vector3 testPoint)
		{
			//transform the test point to cylinder space
			testPoint = Vector3.Transform (testPoint, Matrix.Invert (Transform));

			// The result is moved back to world space, so callers pass and receive world points.
			Vector3 closestCylinder_Local = FindClosestPoint_Local (testPoint);

			//transform back to world space
			return Vector3.Transform (closestCylinder_Local, Transform);
		}

		/// <summary>
		/// The case is chosen by where the point projects onto the spine. Inside the open interval
		/// (0,1) the closest point is on or within the side. At or before the start it is taken from
		/// the start cap disc, and otherwise from the end cap disc.
		/// </summary>
		private Vector3 FindClosestPoint_Local(Vector3 testPoint)
		{
			//find the scalar value of the cylindrical spine that is closest to the testpoint
			float scalarClosest = GeomtricHelper.FindClosestPoint (Spine, testPoint);

			if (scalarClosest > 0 && scalarClosest < 1) {
				//if the scalar is between [0,1] then compute the full distance vector and determine if it is within the radius.  If so,
				//then it is inside the cylinder.  If not, then normalize it and then rescale with the radius to find the closest point
				//on the cylinder.
                
				//find point location
				Vector3 pointOnSpine = Spine.Position + Spine.Direction * scalarClosest;

				//find delta vector
				Vector3 deltaVec = pointOnSpine - Spine.Position;

				//find vector from start point to point
				Vector3 startPointToPt = testPoint - Spine.Position;
				//calculate the vector perpindicular to the spine that points to the point
				Vector3 orthoSpineToPoint = startPointToPt - deltaVec;

				// A point strictly inside is its own closest point. At or beyond the radius it is
				// pushed to the side surface at the same spine height.
				if (orthoSpineToPoint.LengthSquared () < RadiusSquared) {
					//the point is inside the cylinder
					return testPoint;
				} else {
					//the point is not inside the cylinder, find the closest point
					
					return pointOnSpine + Vector3.Normalize(orthoSpineToPoint)*Radius;

				}
			} else if (scalarClosest <= 0) {
				//if the closest value is before the start point, we want to determine if:
				//1) the point is projected into the radius of the cylinder in the cylinder space.  If this is true, then
				//	the closestPoint = the projected point + the scalar value in the direction of the spine before the cylinder start point.
				//2) the point is not projected into the cylinder radius.  Then we want to project the scalar value onto the start point
				//   as a cone.  

				//vector from start point (sphere center of the cone) to the testpoint
				Vector3 startPointToPt = testPoint - StartPoint;

				//scale the unit direction vector by the scalar value to find the projection of the testpoint onto the spine.
				Vector3 ProjOntoSpine = scalarClosest * Spine.Direction;

				//compute the vector orthogonal to the spine direction, and pointing to the testpoint.
				Vector3 orthoSpineToPoint = startPointToPt - ProjOntoSpine;

				// The perpendicular offset is applied at StartPoint, so the result lies on the
				// start cap disc. With Radius 1 and an offset of length 3, it is cut to length 1
				// in the same direction.
				if (orthoSpineToPoint.LengthSquared () <= RadiusSquared) {
					//the point is inside the cylinder radius
					return StartPoint + orthoSpineToPoint;
				} else {
					//the point is not inside the cylinder radius
					orthoSpineToPoint = Vector3.Normalize (orthoSpineToPoint) * Radius;
					return StartPoint + orthoSpineToPoint;
				}
			} else {
				//if the closest value is after the end point, we want to determine if:
				//1) the point is project into the radius of cylinder in the cylinder space.  Then:
				//	closest Point = the projected point + the scalar value in the direction of the spine after the end point
				//2) the point is not projected into the radius.  Then
				//	the closestPoint = the cone of the sphere at the end point.

				//find the vector pointing from the end point to the testpoint
				Vector3 endPointToTestPoint = testPoint - EndPoint;
				
				// The projection is measured from EndPoint, so only the component perpendicular to
				// the spine survives to place the point on the end cap disc.
				float scalarFromEndPoint = GeomtricHelper.GetProjectionScalar (endPointToTestPoint, Spine.Direction);
				Vector3 linedScalarDist = scalarFromEndPoint * Spine.Direction;

				Vector3 orthoSpineToPoint = endPointToTestPoint - linedScalarDist;

				if (orthoSpineToPoint.LengthSquared () <= RadiusSquared) {
					return EndPoint + orthoSpineToPoint;
				} else {
					orthoSpineToPoint = Vector3.Normalize (orthoSpineToPoint) * Radius;
					return EndPoint + orthoSpineToPoint;
				}
			}
		}

		/// <summary>
		/// Determiens if a ray (representing a disc with normal vector) intersecs this cylinder
		/// </summary>
		/// <param name="capPointNormal"></param>
		/// <param name="capRadius"></param>
		/// <returns></returns>
		public bool DoesCapIntersect(Ray capPointNormal, float capRadius)
		{
			// A cap whose center is inside this cylinder intersects it.
			if (ContainsPoint (capPointNormal.Position)) {
				return true;
			}

			// This uses the world-space spine. Clamping to [0,1] keeps the nearest spine point on
			// the finite segment rather than its infinite line.
			Ray transSpine = TransformedSpine;

			//calculate the nearest point on the cylinder spine to the center point of the cap.
			float scalarRayClosestToPoint = GeomtricHelper.FindClosestPoint (transSpine, capPointNormal.Position);
			scalarRayClosestToPoint = GeomtricHelper.Clamp (scalarRayClosestToPoint, 0.0f, 1.0f);

			Vector3 pointOnSpine = transSpine.Position + transSpine.Direction * scalarRayClosestToPoint;
						
			//compute a triangle with the point on the spine being the origin:
			//pointOnSpine -> capcenter
			//capCenter -> this
			//this -> pointOnSpine
			//these three lines compose a triangle.

			Vector3 deltaVec = pointOnSpine - capPointNormal.Position;

			//construct a plane with the normal as the plane's normal direction so that we can project the deltaVec onto the plane.
			//we are stack the plane on top of delta vec so that the delta vector begins at the plane's origin
			Plane capPlane = GeomtricHelper.CreatePlaneFromPointNormal(capPointNormal.Position, capPointNormal.Direction);

			//project delta vec onto the cap plane
			deltaVec = GeomtricHelper.ProjectOnto (deltaVec, capPlane);

			//create a ray with the delta Vec
			Ray acrossDiscRay = new Ray (capPointNormal.Position, deltaVec);

			// The cap counts as intersecting only when the cylinder surface along this in-plane
			// direction is strictly closer to the cap center than capRadius.
			float? intersectingTime = GetRayIntersectTime(acrossDiscRay);

			if (!intersectingTime.HasValue) {
				//the ray does not intersect the cylinder at all!
				return false;
			}
												
			//The projected point cannot be inside of the cylinder (because it is along the spine)
			return (acrossDiscRay.Direction * intersectingTime.Value).LengthSquared () < (capRadius * capRadius);
		}


		/// <summary>
		/// Checks to see if the point <paramref name="testPoint"/> is within the volume of the cylinder, including the boundary.
		/// </summary>
		/// <param name="testPoint"></param>
		/// <returns></returns>
		public Boolean ContainsPoint(Vector3 testPoint)
		{
			//transform test point to cylinder space
			testPoint = Vector3.Transform (testPoint, Matrix.Invert (Transform));

			Vector3 directionFromStart = testPoint - Spine.Position;

			// This dot product divided by the squared spine length is the projection scalar.
			// Comparing against the squared length checks the range [0,1] without dividing.
			float denom = Vector3.Dot (directionFromStart, Spine.Direction);

			if (denom < 0.0f || denom > Spine.Direction.LengthSquared ()) {
				//the point lies before the start or beyond the end of the spine
				return false;
			}

			// This is the squared distance from the spine line. With the spine from (0,0,0) to
			// (0,2,0) and the point (1,1,0): 2 - 4/4 = 1. The boundary is included, since equality
			// is not rejected.
			float dist = directionFromStart.LengthSquared () - (denom * denom) / Spine.Direction.LengthSquared ();

			if (dist > RadiusSquared) {
				return false;
			} else {
				return true;
			}
		}

		/// <summary>
		/// Gets the ray intersect time for the lateral cylinder side (that is, ignores the caps)
		/// </summary>
		/// <param name="ray"></param>
		public static float? GetRayIntersectTimeCylinderSide(Ray ray, Ray cylinderSpine, float radius)
		{
			//Find the intersection of the line with the cylinders walls:
			//We start with ||(P1 + t_1*d) - cylinderSpine.Position - (cylinderSpine.Direction.Dot(P1 + t_1*d-cylinderSpine.Position))cylinderSpine.Direction|| = r^2

			//define r1 := P1 - cylinderSpine.Position
			Vector3 r1 = ray.Position - cylinderSpine.Position;
			// The distance from the axis is |(r1 + t*d) x a| / |a|. Squaring and setting it to r
			// gives |r1 x a + t*(d x a)|^2 = r^2 |a|^2, which expands to the coefficients below.
			Vector3 crossR1CylinderDir = Vector3.Cross (r1, cylinderSpine.Direction);

			Vector3 crossRayCylinderDir = Vector3.Cross (ray.Direction, cylinderSpine.Direction);

			float magnitudeCylDirSquared = Vector3.Dot (cylinderSpine.Direction, cylinderSpine.Direction);
			//we have simplified the equation into a second order polynomial written here
			//At^2 + Bt + C = 0 
			float A = Vector3.Dot (crossRayCylinderDir, crossRayCylinderDir);
			float B = 2.0f * Vector3.Dot (crossRayCylinderDir, crossR1CylinderDir);
			float C = Vector3.Dot (crossR1CylinderDir, crossR1CylinderDir) - radius*radius*magnitudeCylDirSquared;

			//use the determinant to tell us how many solutions there are.
			float det = B*B - 4*A*C;

			if (det < 0.0f) {
				//there are no solutions
				return null;
			}

			// A ray parallel to the spine makes A and B zero, so both roots are NaN. Both range
			// checks then fail and null is returned, leaving such rays to the caps. Which root is
			// smaller is not fixed by the names; Math.Min below settles it.
			float tMin = (-B + (float)Math.Sqrt(det))/(2.0f*A);
			float tMax = (-B - (float)Math.Sqrt(det))/(2.0f*A);

			//find the scalar multiple of the direction to the new position
			Vector3 intMinPos = ray.Position + ray.Direction * tMin;
			//calculate the vector from the start of the cylinder spine to the ray position
			Vector3 minIntSpineToRayPt = intMinPos - cylinderSpine.Position;
			//find the scalar value of that vector projected onto the spine of the cylinder
			float minIntLinePosScalar = GeomtricHelper.GetProjectionScalar (minIntSpineToRayPt, cylinderSpine.Direction);

			// A root only counts if it is at or after the ray origin and its hit point projects
			// within [0,1] on the spine. This cuts the infinite side down to the finite segment.
			bool minInt = tMin >= 0 && minIntLinePosScalar >= 0 && minIntLinePosScalar <= 1;


			intMinPos = ray.Position + ray.Direction * tMax;
			//calculate the vector from the start of the cylinder spine to the ray position
			minIntSpineToRayPt = intMinPos - cylinderSpine.Position;
			//find the scalar value of that vector projected onto the spine of the cylinder
			minIntLinePosScalar = GeomtricHelper.GetProjectionScalar (minIntSpineToRayPt, cylinderSpine.Direction);

			bool maxInt = tMax >= 0 && minIntLinePosScalar >= 0 && minIntLinePosScalar <= 1;


			if (minInt) {
				if (maxInt)
					return Math.Min (tMin, tMax);
				else
					return tMin;
			} else {
				if (maxInt)
					return tMax;
				else
					return null;
			}
		}

		/// <summary>
		/// Returns the time at which the ray intersects, if any.  If it intersets more than once, the mininum time is returned.
		/// </summary>
		/// <param name="ray"></param>
		/// <returns></returns>
		public float? GetRayIntersectTime(Ray ray)
		{
			//transform ray to cylinder space
			ray = GeomtricHelper.Transform (ray, Matrix.Invert (Transform));

			//first, get the cap planes
			float spineLength = Spine.Direction.Length ();
			// The ray was moved into cylinder space above, and the times it yields are also valid
			// on the world ray because the parameter is preserved. A zero-length spine makes this
			// normal NaN.
			Vector3 normalizedDirFromSpine = Spine.Direction / spineLength;

			//calculate the cap plane locations
			Plane capStartPlane = GeomtricHelper.CreatePlaneFromPointNormal (StartPoint, normalizedDirFromSpine);
			//get the time that the ray intersects the plane
			float? capStartIntTime = ray.Intersects (capStartPlane);

			// A cap-plane hit only counts within Radius of the cap center, boundary included.
			if (capStartIntTime != null) {
				//find the position that the intersection occurs

				Vector3 intPos = ray.Position + ray.Direction * capStartIntTime.Value;

				//determine if the plane intersection occured inside the circle
				Vector3 capCenterVecToPlaneIntersection = intPos - StartPoint;

				//if its outside the cylinder's cap, then it does not intersect the ap
				if (capCenterVecToPlaneIntersection.LengthSquared () > RadiusSquared) {
					//it is outside - set no intersection
					capStartIntTime = null;
				}
			}
			//repeat above for end cap
			Plane capEndPlane = GeomtricHelper.CreatePlaneFromPointNormal (EndPoint, normalizedDirFromSpine);
			// Same test as the start cap, measured from EndPoint.
			float? capEndIntTime = ray.Intersects (capEndPlane);

			if (capEndIntTime != null) {
				//find the position where the integersection occurs
				Vector3 intPos = ray.Position + ray.Direction * capEndIntTime.Value;

				//calculate vector from center of cap circle to the plane intersecition
				Vector3 capCenterVecToPlaneIntersection = intPos - EndPoint;

				//if the squared length is too big, then it is outside of the cap, then it does not intersect the cap
				if (capCenterVecToPlaneIntersection.LengthSquared () > RadiusSquared) {
					//set no intersection because it is outside of the cap
					capEndIntTime = null;
				}
			}

			// A line through both cap discs crosses the interior between them. The side cannot
			// give an earlier time, so the side test is skipped.
			if (capStartIntTime != null && capEndIntTime != null) {
				//then set the int position to be the position at the smallest time of the intersections
				return Math.Min (capStartIntTime.Value, capEndIntTime.Value);
			} 

			//check to see if the costly operation of finding the side intersection is necessary (that is, if they do not intersect the caps)
			float? cylinderSideInt = GetRayIntersectTimeCylinderSide (ray, this.Spine, Radius);
			if (cylinderSideInt == null && capStartIntTime == null && capEndIntTime == null) {
				//then this means that we intersect neither the end caps nor the side, so there is no intersection
				return null;
			} 

			//we know that the ray intersects something.  Return the smallest of them.
			float? minimumIntTime = capStartIntTime;
			if (capEndIntTime != null) {
				if (minimumIntTime != null) {
						minimumIntTime = Math.Min (minimumIntTime.Value, capEndIntTime.Value);
				} else {
					minimumIntTime = capEndIntTime;
				}
			}

			if (cylinderSideInt != null) {
				if (minimumIntTime != null) {
					minimumIntTime = Math.Min (minimumIntTime.Value, cylinderSideInt.Value);
				} else {
					minimumIntTime = cylinderSideInt;
				}
			}

            return minimumIntTime;
		}

		public bool Intersects(IShape3D otherShape)
		{
			// Argument order follows each Intersections3D signature, so the sphere and box cases
			// pass this second. Any other shape type throws.
			if (otherShape is Sphere) {
				return Intersections3D.SphereCylinder ((Sphere)otherShape, this);
			}
			else if (otherShape is OrientedBox) {
				return Intersections3D.OrientedBoxCylinder ((OrientedBox)otherShape, this);
			}
			else if (otherShape is Cylinder) {
				return Intersections3D.CylinderCylinder (this, (Cylinder)otherShape);
			}
			else if (otherShape is Capsule) {
				return Intersections3D.CylinderCapsule (this, (Capsule)otherShape);
			}
			else {
				throw new NotImplementedException ();
			}
		}

	}
}
