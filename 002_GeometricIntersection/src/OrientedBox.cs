using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
	/// <summary>
	/// Box is given in box space and Transform places it in the world. The methods take inputs back
	/// through the inverse of Transform, so Transform must be invertible.
	/// </summary>
	public class OrientedBox : IShape3D
	{
		/// <summary>
		/// Represents an axis aligned bounding box that will be transformed by the Transform matrix
		/// </summary>
		public BoundingBox Box{ get; set; }

		/// <summary>
		/// The transformation matrix the shape
		/// </summary>
		public Matrix Transform{ get; set; }

		public Vector3 HalfDims{
			get{ return (Box.Max - Box.Min) * 0.5f; }
		}

		public OrientedBox()
			:this(new BoundingBox(), Matrix.Identity)
		{}

		/// <summary>
		/// fullDims are edge lengths and the box is centered on the origin. For example, (2,4,6)
		/// gives Min (-1,-2,-3) and Max (1,2,3).
		/// </summary>
		public OrientedBox(Vector3 fullDims, Matrix trans)
			:this(new BoundingBox(-fullDims*0.5f, fullDims*0.5f), trans)
		{
		}

		public OrientedBox(Vector3 fullDims)
			:this(new BoundingBox(-fullDims*0.5f, fullDims*0.5f), Matrix.Identity)
		{
		}


		public OrientedBox(BoundingBox box, Matrix trans)
		{
			Box = box;
			Transform = trans;
		}

		/// <summary>
		/// Calculates the boudning radius of the shape
		/// </summary>
		/// <returns></returns>
		public float CalculateBoundingRadius()
		{
			// This is half the diagonal, measured in box space before Transform. Half dimensions
			// (1,1,1) give about 1.732.
			return HalfDims.Length();
		}

		private class BoxFace
		{
			public Plane FacePlane;
			public float? RayIntTime = null;
			public float RayIntDistSq = float.MaxValue;
			public Vector3 ClosestFacePt = Vector3.Zero;
			public BoxFace(Plane plane){ FacePlane = plane; }
		}

		/// <summary>
		/// The planes sit at plus and minus halfDims around the origin, each with its normal
		/// pointing out of the box. They match Box only while Box is centered on the origin, as the
		/// fullDims constructors build it.
		/// </summary>
		static BoxFace[] GetFaces(BoundingBox box)
		{
			BoxFace[] faces = new BoxFace[6];


			Vector3 halfDims = (box.Max - box.Min)*.5f;

			faces[0] = new BoxFace(new Plane(Vector3.UnitX, -halfDims.X)); 
			faces[1] = new BoxFace(new Plane(Vector3.UnitY, -halfDims.Y)); 
			faces[2] = new BoxFace(new Plane(Vector3.UnitZ, -halfDims.Z)); 

			faces[3] = new BoxFace(new Plane(-Vector3.UnitX, -halfDims.X)); 
			faces[4] = new BoxFace(new Plane(-Vector3.UnitY, -halfDims.Y)); 
			faces[5] = new BoxFace(new Plane(-Vector3.UnitZ, -halfDims.Z)); 

			return faces;
		}

		public Ray[] GetEdges()
		{
			Ray[] rays = GetEdges (Box);
			for (int i = 0; i < rays.Length; i++) {
				// Positions get the full transform, including translation. Directions use
				// TransformNormal, so translation does not move them. Each direction keeps the
				// full edge length, so scalars 0 to 1 span the whole edge.
				rays [i].Position = Vector3.Transform (rays [i].Position, Transform);
				rays [i].Direction = Vector3.TransformNormal (rays [i].Direction, Transform);
			}

			return rays;
		}

		public static Ray[] GetEdges(BoundingBox box)
		{
			Ray[] rays = new Ray[12];

			// The pairing relies on GetCorners returning one face's four corners in order, then
			// the opposite face's four in the same order.
			Vector3[] corners = box.GetCorners ();

			//front
			rays[0] = new Ray(corners[0], corners[1]-corners[0]);
			rays[1] = new Ray(corners[1], corners[2]-corners[1]);
			rays[2] = new Ray(corners[2], corners[3]-corners[2]);
			rays[3] = new Ray(corners[3], corners[0]-corners[3]);

			//sides
			rays[4] = new Ray(corners[0], corners[4]-corners[0]);
			rays[5] = new Ray(corners[1], corners[5]-corners[1]);
			rays[6] = new Ray(corners[2], corners[6]-corners[2]);
			rays[7] = new Ray(corners[3], corners[7]-corners[3]);

			//back
			rays[8] = new Ray(corners[4], corners[5]-corners[4]);
			rays[9] = new Ray(corners[5], corners[6]-corners[5]);
			rays[10] = new Ray(corners[6], corners[7]-corners[6]);
			rays[11] = new Ray(corners[7], corners[4]-corners[7]);

			return rays;
		}

		/// <summary>
		/// Finds closest point on the boundary or interior of the box to the given point. 
		/// </summary>
		/// <param name="point"></param>
		/// <param name="box"></param>
		/// <returns></returns>
		public static Vector3 FindClosestPoint(Vector3 point, BoundingBox box, out float distSq)
		{
			// The dot products with unit axes copy the components unchanged. So point must already
			// be in box space, and the box is taken as centered on the origin.
			Vector3 boxSpacePoint = new Vector3 (
				Vector3.Dot (point, Vector3.UnitX),
				Vector3.Dot (point, Vector3.UnitY),
				Vector3.Dot (point, Vector3.UnitZ));
			
			Vector3 halfDims = (box.Max - box.Min)*.5f;

			Vector3 deltaVec = Vector3.Zero;

			if (boxSpacePoint.X < -halfDims.X){
				deltaVec.X = boxSpacePoint.X + halfDims.X;
				boxSpacePoint.X = -halfDims.X;
			}else if(boxSpacePoint.X > halfDims.X){
				deltaVec.X = boxSpacePoint.X - halfDims.X;
				boxSpacePoint.X = halfDims.X;
			}

			if (boxSpacePoint.Y < -halfDims.Y){
				deltaVec.Y += boxSpacePoint.Y + halfDims.Y;
				boxSpacePoint.Y = -halfDims.Y;
			}else if(boxSpacePoint.Y > halfDims.Y){
				deltaVec.Y += boxSpacePoint.Y - halfDims.Y;
				boxSpacePoint.Y = halfDims.Y;
			}


			if (boxSpacePoint.Z < -halfDims.Z){
				deltaVec.Z += boxSpacePoint.Z + halfDims.Z;
				boxSpacePoint.Z = -halfDims.Z;
			}else if(boxSpacePoint.Z > halfDims.Z){
				deltaVec.Z += boxSpacePoint.Z - halfDims.Z;
				boxSpacePoint.Z = halfDims.Z;
			}

			// This is zero when the point is inside. With halfDims (1,1,1) and point (3,0,0), the
			// result is (1,0,0) with distSq 4.
			distSq = deltaVec.LengthSquared ();

			return boxSpacePoint;
		}

		/// <summary>
		/// Finds the closest point on the boundary or interior of the box to the given point. 
		/// </summary>
		/// <param name="closestPoint"></param>
		/// <param name="distSq">Distance squared</param>
		/// <returns>The closest point, in world space</returns>
		public Vector3 FindClosestPoint(Vector3 closestPoint, out float distSq)
		{
			Matrix invTrans = Matrix.Invert (Transform);

			//transform point to box space
			closestPoint = Vector3.Transform (closestPoint, invTrans);

			Vector3 halfDims = (Box.Max - Box.Min) * 0.5f;

			Vector3 deltaVec = Vector3.Zero;
			
			if (closestPoint.X < -halfDims.X) {
				deltaVec.X = closestPoint.X + halfDims.X;
				closestPoint.X = -halfDims.X;
			} else if (closestPoint.X > halfDims.X) {
				deltaVec.X = closestPoint.X - halfDims.X;
				closestPoint.X = halfDims.X;
			}

			if (closestPoint.Y < -halfDims.Y) {
				deltaVec.Y = closestPoint.Y + halfDims.Y;
				closestPoint.Y = -halfDims.Y;
			} else if (closestPoint.Y > halfDims.Y) {
				deltaVec.Y = closestPoint.Y - halfDims.Y;
				closestPoint.Y = halfDims.Y;
			}


			if (closestPoint.Z < -halfDims.Z) {
				deltaVec.Z = closestPoint.Z + halfDims.Z;
				closestPoint.Z = -halfDims.Z;
			} else if (closestPoint.Z > halfDims.Z) {
				deltaVec.Z = closestPoint.Z - halfDims.Z;
				closestPoint.Z = halfDims.Z;
			}

			// distSq is measured in box space, so it equals the world distance only when Transform
			// has no scale.
			distSq = deltaVec.LengthSquared ();

			//transform poitn back to world space
			return Vector3.Transform (closestPoint, Transform);
		}

		public bool FindClosestPoint(Ray ray, out float rayScalar, out Vector3 boxPos, out float distSq)
		{
			//transform ray to box space
			Ray boxSpaceRay = GeomtricHelper.Transform (ray, Matrix.Invert(Transform));

			// Each face scalar lies in [0,1], so only the segment from ray.Position to
			// ray.Position + ray.Direction is searched. The scalar found on the box-space ray is
			// reused on the world ray, because an affine transform maps position and direction
			// alike and keeps the parameter.
			BoxFace[] faces = GetFaces (Box);
			for (int i = 0; i < 6; i++) {
				BoxFace face = faces [i];
				
				//find the closest point on the face plane
				float closestScalarPoint = GeomtricHelper.FindClosestPoint (boxSpaceRay, face.FacePlane);
				//transform the ray so that it is in world space again
				Vector3 pointOnFace = ray.Position + ray.Direction*closestScalarPoint;
				//now find the closest point on the box
				pointOnFace = FindClosestPoint (pointOnFace, out face.RayIntDistSq);

				face.RayIntTime = closestScalarPoint;
				face.ClosestFacePt = pointOnFace;
			}

			int closestIndex = -1;
			float minDistSq = float.MaxValue;
			for (int i = 0; i < 6; i++) {
				// The face with the smallest distance wins; on a tie the earlier face is kept.
				if (faces [i].RayIntTime != null && faces [i].RayIntDistSq < minDistSq) {
					closestIndex = i;
					minDistSq = faces [i].RayIntDistSq;
				}
			}

			if (closestIndex != -1) {
				rayScalar = faces [closestIndex].RayIntTime.Value;
				boxPos = faces [closestIndex].ClosestFacePt;
				distSq = faces [closestIndex].RayIntDistSq;
				return true;
			} else {
				rayScalar = 0.0f;
				boxPos = Vector3.Zero;
				distSq = 0.0f;
				return false;
			}			
		}

		public bool ContainsPoint(Vector3 testPoint)
		{
			//transform test point to box space
			testPoint = Vector3.Transform (testPoint, Matrix.Invert (Transform));
			return Box.Contains (testPoint) == ContainmentType.Contains;
		}

		public float? GetRayIntersectTime(Ray ray)
		{
			//transform the ray to box space
			ray = GeomtricHelper.Transform (ray, Matrix.Invert(Transform));

			// The hit time on the box-space ray is also the time on the world ray, since the
			// transform preserves the ray parameter.
			return ray.Intersects (Box);
		}

		public bool Intersects(IShape3D otherShape)
		{
			if (otherShape is OrientedBox) {
				return Intersections3D.OrientedBoxOrientedBox (this, (OrientedBox)otherShape);
			}
			else if (otherShape is Sphere) {
				//if there is an overlap it will work both ways
				return Intersections3D.SphereOrientedBox ((Sphere)otherShape, this);
			} 
			else if (otherShape is Cylinder) {
					return Intersections3D.OrientedBoxCylinder (this, (Cylinder)otherShape);
			}
			else if (otherShape is Capsule) {
					return Intersections3D.OrientedBoxCapsule(this, (Capsule)otherShape);
			}
			else{
				throw new NotImplementedException();
			}
		}
	}
}
