/*
 * Holds the pairwise 3D overlap tests among oriented boxes, spheres, cylinders and capsules, plus
 * tests of aligned boxes against cylinders and capsules. Each test either works in world space
 * through the shapes' Transformed properties or moves one shape into the other's local space with
 * the inverse of its Transform. Capsule tests split a capsule into its end spheres and cylinder
 * body, or treat it as all points within Radius of its cylinder spine segment. Spine times are
 * fractions of a segment, with 0 at its start and 1 at its end.
 */
using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public static class Intersections3D
    {
        /// <summary>
        /// Separating axis test over fifteen axes: the three axes of each box and the nine pairings
        /// of one axis from each. The boxes are apart as soon as the centre offset projected on an
        /// axis exceeds the sum of both boxes' projected half extents.
        /// </summary>
        public static bool OrientedBoxOrientedBox(OrientedBox box1, OrientedBox box2)
        {
            // t is the offset between centres, taken from the translations; a is that offset
            // expressed along box1's axes.
            var t = box2.Transform.Translation - box1.Transform.Translation;
            var a = new Vector3(Vector3.Dot(t, box1.Transform.Right), Vector3.Dot(t, box1.Transform.Up), Vector3.Dot(t, box1.Transform.Forward));

            // c[i,j] is the dot product of box1 axis i with box2 axis j, and every later
            // projection reads from it.
            var c = new float[3,3];
            var box1Axes = new[] { box1.Transform.Right, box1.Transform.Up, box1.Transform.Forward };
            var box2Axes = new[] { box2.Transform.Right, box2.Transform.Up, box2.Transform.Forward };
            for (var ii = 0; ii < 3; ++ii)
            {
                for (var jj = 0; jj < 3; ++jj)
                {
                    c[ii,jj] = Vector3.Dot(box1Axes[ii], box2Axes[jj]);
                }
            }
            // e and i are the half extents of the two local boxes. Centres come only from
            // Transform, so each box is treated as centred on its translation.
            var e = (box1.Box.Max - box1.Box.Min) * 0.5f;
            var i = (box2.Box.Max - box2.Box.Min) * 0.5f;
            // Axes of box1. Example: both boxes have half extents (1,1,1), neither is rotated, and
            // box2 is moved 3 along X. Then c is the identity and a is (3,0,0), and for j = 0 dist
            // 3 exceeds r 1 plus d 1, so the boxes are apart.
            for (int j = 0; j < 3; j++)
            {
                var r = 0.0f;
                if (j == 0) r = e.X;
                else if (j == 1) r = e.Y;
                else if (j == 2) r = e.Z;

                var d = i.X * Math.Abs(c[j,0]) + i.Y * Math.Abs(c[j,1]) + i.Z * Math.Abs(c[j,2]);

                var dist = 0.0f;
                if (j == 0) dist = Math.Abs(a.X);
                else if (j == 1) dist = Math.Abs(a.Y);
                else if (j == 2) dist = Math.Abs(a.Z);

                if (dist > r + d)
                    return false;
            }
            // Axes of box2: box1's extents are projected through column k of c, and the offset's
            // projection is a dotted with that column.
            for (int k = 0; k < 3; k++)
            {
                var r = e.X * Math.Abs(c[0,k]) + e.Y * Math.Abs(c[1,k]) + e.Z * Math.Abs(c[2,k]);

                var h = 0.0f;
                if (k == 0) h = i.X;
                else if (k == 1) h = i.Y;
                else if (k == 2) h = i.Z;

                var dist = Math.Abs(a.X * c[0,k] + a.Y * c[1,k] + a.Z * c[2,k]);

                if (dist > r + h)
                    return false;
            }
            #region angle checks
            // Cross-product axes in three groups of three, pairing box1's Right, Up, then Forward
            // with each box2 axis. Each axis's extents and offset are read from c and a, so no
            // cross product is ever formed.
            var r1 = e.Y * Math.Abs(c[2,0]) + e.Z * Math.Abs(c[1,0]);
            var r2 = i.Y * Math.Abs(c[0,2]) + i.Z * Math.Abs(c[0,1]);
            var dist1 = Math.Abs(a.Z * c[1,0] - a.Y * c[2,0]);
            if (dist1 > r1 + r2) return false;
            r1 = e.Y * Math.Abs(c[2,1]) + e.Z * Math.Abs(c[1,1]);
            r2 = i.X * Math.Abs(c[0,2]) + i.Z * Math.Abs(c[0,0]);
            dist1 = Math.Abs(a.Z * c[1,1] - a.Y * c[2,1]);
            if (dist1 > r1 + r2) return false;
            r1 = e.Y * Math.Abs(c[2,2]) + e.Z * Math.Abs(c[1,2]);
            r2 = i.X * Math.Abs(c[0,1]) + i.Y * Math.Abs(c[0,0]);
            dist1 = Math.Abs(a.Z * c[1,2] - a.Y * c[2,2]);
            if (dist1 > r1 + r2) return false;

            r1 = e.X * Math.Abs(c[2,0]) + e.Z * Math.Abs(c[0,0]);
            r2 = i.Y * Math.Abs(c[1,2]) + i.Z * Math.Abs(c[1,1]);
            dist1 = Math.Abs(a.X * c[2,0] - a.Z * c[0,0]);
            if (dist1 > r1 + r2) return false;
            r1 = e.X * Math.Abs(c[2,1]) + e.Z * Math.Abs(c[0,1]);
            r2 = i.X * Math.Abs(c[1,2]) + i.Z * Math.Abs(c[1,0]);
            dist1 = Math.Abs(a.X * c[2,1] - a.Z * c[0,1]);
            if (dist1 > r1 + r2) return false;
            r1 = e.X * Math.Abs(c[2,2]) + e.Z * Math.Abs(c[0,2]);
            r2 = i.X * Math.Abs(c[1,1]) + i.Y * Math.Abs(c[1,0]);
            dist1 = Math.Abs(a.X * c[2,2] - a.Z * c[0,2]);
            if (dist1 > r1 + r2) return false;

            r1 = e.X * Math.Abs(c[1,0]) + e.Y * Math.Abs(c[0,0]);
            r2 = i.Y * Math.Abs(c[2,2]) + i.Z * Math.Abs(c[2,1]);
            dist1 = Math.Abs(a.Y * c[0,0] - a.X * c[1,0]);
            if (dist1 > r1 + r2) return false;
            r1 = e.X * Math.Abs(c[1,1]) + e.Y * Math.Abs(c[0,1]);
            r2 = i.X * Math.Abs(c[2,2]) + i.Z * Math.Abs(c[2,0]);
            dist1 = Math.Abs(a.Y * c[0,1] - a.X * c[1,1]);
            if (dist1 > r1 + r2) return false;
            r1 = e.X * Math.Abs(c[1,2]) + e.Y * Math.Abs(c[0,2]);
            r2 = i.X * Math.Abs(c[2,1]) + i.Y * Math.Abs(c[2,0]);
            dist1 = Math.Abs(a.Y * c[0,2] - a.X * c[1,2]);
            if (dist1 > r1 + r2) return false;
            #endregion

            return true;
        }

        public static bool SphereSphere(Sphere sphere1, Sphere sphere2)
        {
            var difference = sphere1.Position - sphere2.Position;
            var totalRadius = sphere1.Radius + sphere2.Radius;
            // Squares the summed radius so it can be compared with the squared centre distance.
            // Example: radii 1 and 2 with centres 3 apart give 9 < 9, which is false, so touching
            // spheres do not count.
            totalRadius *= totalRadius;
            return difference.LengthSquared() < totalRadius;
        }

        public static bool SphereOrientedBox(Sphere sphere, OrientedBox box)
        {
            // Use the inverse box transform rather than create a new Oriented box every frame
            var xSphere = sphere.ToXnaSphere();
            // Only the centre moves into box space. The radius is used unchanged, and box.Box is
            // then tested as an axis-aligned box.
            xSphere.Center = Vector3.Transform(xSphere.Center, Matrix.Invert(box.Transform));
            return box.Box.Intersects(xSphere);
        }

        public static bool SphereCylinder(Sphere sphere, Cylinder cylinder)
        {
            var closest = cylinder.FindClosestPoint(sphere.Position);
            return sphere.ContainsPoint(closest);
        }

        /// <summary>
        /// Times of the closest points of the two spine lines. Parallel spines have no unique pair, so
        /// time2 is the point of segment 2 nearest ray1's start and time1 the point of ray1 nearest that.
        /// </summary>
        static void FindClosestSpineTimes(Ray ray1, Ray ray2, ref float time1, ref float time2)
        {
            // When the helper reports success, its times are used as they stand, which may lie
            // outside 0 to 1.
            if (GeomtricHelper.FindClosestPoints(ray1, ray2, ref time1, ref time2))
                return;
            // time2 is clamped so the reference point lies on segment 2, while time1 is left
            // unclamped for the caller to clamp or range-check.
            time2 = GeomtricHelper.Clamp(GeomtricHelper.FindClosestPoint(ray2, ray1.Position), 0, 1);
            time1 = GeomtricHelper.FindClosestPoint(ray1, ray2.Position + ray2.Direction * time2);
        }

        public static bool CylinderCylinder(Cylinder cylinder1, Cylinder cylinder2)
        {
            var ray1 = cylinder1.TransformedSpine;
            var ray2 = cylinder2.TransformedSpine;
            var time1 = 0.0f;
            var time2 = 0.0f;
            FindClosestSpineTimes(ray1, ray2, ref time1, ref time2);

            var totalRadiusSquared = cylinder1.Radius + cylinder2.Radius;
            totalRadiusSquared *= totalRadiusSquared;

            // Both closest points lie strictly inside their segments, so the gap between them is
            // the shortest distance between the spines and is compared with the summed radii.
            if (time1 > 0.0f && time1 < 1.0f && time2 > 0 && time2 < 1)
            {
                var ptOnRay1 = ray1.Position + ray1.Direction * time1;
                var ptOnRay2 = ray2.Position + ray2.Direction * time2;
                var lenBw = ptOnRay2 - ptOnRay1; // this is normal to both lines
                return lenBw.LengthSquared() < totalRadiusSquared;
            }

            // Clamp to 0-1, then test to see if closest pt is w/radius of the other cyl
            var clampedTime1 = GeomtricHelper.Clamp(time1, 0, 1);
            var clampedTime2 = GeomtricHelper.Clamp(time2, 0, 1);

            var ptOnRayClamped = ray1.Position + ray1.Direction * clampedTime1;
            var ptOnRayClamped2 = ray2.Position + ray2.Direction * clampedTime2;
            // Check either closest to 1's cap
            if (time1 > 0 && time1 < 1)
            {
                var ray2AtEnd = new Ray(ptOnRayClamped2, Vector3.Normalize(ray2.Direction));
                return cylinder1.DoesCapIntersect(ray2AtEnd, cylinder2.Radius);
            }
            if (time2 > 0 && time2 < 1)
            {
                var ray1AtEnd = new Ray(ptOnRayClamped, Vector3.Normalize(ray1.Direction));
                return cylinder2.DoesCapIntersect(ray1AtEnd, cylinder1.Radius);
            }

            // Both closest times fall outside their segments, so each clamped end is checked
            // against the other cylinder, and a hit from either check counts.
            var ray1AtEnd2 = new Ray(ptOnRayClamped, Vector3.Normalize(ray1.Direction));
            var ray2AtEnd2 = new Ray(ptOnRayClamped2, Vector3.Normalize(ray2.Direction));
            // or check both to see if cap points intersect disk of other cyl
            return cylinder1.DoesCapIntersect(ray2AtEnd2, cylinder2.Radius) || cylinder2.DoesCapIntersect(ray1AtEnd2, cylinder1.Radius);
        }

        public static bool OrientedBoxCylinder_NotWorking(OrientedBox box, Cylinder cylinder)
        {
            float closestPointScalerC2, closestPointScalerBox;
            Vector3 closestPointBox;
            // Returns false at once when the box's FindClosestPoint gives no result for the
            // cylinder's untransformed spine.
            if (!box.FindClosestPoint(cylinder.Spine, out closestPointScalerC2, out closestPointBox, out closestPointScalerBox))
                return false;

            // Check if point in box is also within cylinder
            if (cylinder.ContainsPoint(closestPointBox))
                return true;

            // Find closest point if spinal line was infinite
            var point = cylinder.StartPoint + cylinder.Spine.Direction * 0.5f;
            var dirBwBoxPointAndLine = closestPointBox - point;
            var projOntoSpine = GeomtricHelper.GetProjectionScalar(dirBwBoxPointAndLine, cylinder.Spine.Direction);
            var spineProjection = cylinder.Spine.Direction * projOntoSpine;
            var distFromSpine = dirBwBoxPointAndLine - spineProjection;

            // Check the distance from the spine line (segment) to the point closest on the box
            if (distFromSpine.LengthSquared() > cylinder.RadiusSquared)
                return false;

            if (spineProjection.LengthSquared() < (point - cylinder.StartPoint).LengthSquared())
                return true;

            if (spineProjection.LengthSquared() > (point - cylinder.StartPoint).LengthSquared())
            {
                // Check edges of shapes for penetration. Testing against inverted box works for some reason, oddly enough
                closestPointScalerC2 = GeomtricHelper.Clamp(closestPointScalerC2, 0, 1);
                var ptOnRayC2 = cylinder.Spine.Position + cylinder.Spine.Direction * closestPointScalerC2;
                var boxInverted = Matrix.Invert(box.Transform);
                ptOnRayC2 = Vector3.Transform(ptOnRayC2, boxInverted);
                closestPointBox = Vector3.Transform(closestPointBox, boxInverted);
                distFromSpine = Vector3.TransformNormal(distFromSpine, boxInverted);
                // In updated space
                // Expanded Plane calc
                var planes = new[]
                                 {
                                     new Plane(Vector3.UnitX, -closestPointBox.X),
                                     new Plane(Vector3.UnitY, -closestPointBox.Y),
                                     new Plane(Vector3.UnitZ, -closestPointBox.Z),
                                 };
                var ray = new Ray(ptOnRayC2, distFromSpine);
                foreach (var plane in planes)
                {
                    var time = ray.Intersects(plane);
                    if (time != null && time > 0 && time < 1)
                        return true;
                }
            }

            return false;
        }

        public static bool OrientedBoxCylinder(OrientedBox box, Cylinder cylinder)
        {
            // Moves the cylinder's world spine into box space so box.Box can be tested as an
            // axis-aligned box. The first check treats either spine end strictly inside the box as
            // a hit.
            var cylTrans = GeomtricHelper.Transform(cylinder.TransformedSpine, Matrix.Invert(box.Transform));
            // Check for cyl within box (should hopefully be caught by collision checks)
            if (box.Box.Contains(cylTrans.Position) == ContainmentType.Contains || box.Box.Contains(cylTrans.Position + cylTrans.Direction) == ContainmentType.Contains)
                return true;

            // Check spine for intersection
            var firstIntersect = cylTrans.Intersects(box.Box);
            // The spine direction spans the whole segment, so a hit time strictly between 0 and 1
            // means the segment itself enters the box.
            if (firstIntersect != null && firstIntersect.Value > 0 && firstIntersect < 1)
                return true;

            // Check edges of cylinder; might not actually be that slow as we don't have to do normalization stuff.
            var edges = box.GetEdges();
            foreach (var edge in edges)
            {
                firstIntersect = cylinder.GetRayIntersectTime(edge);
                if (firstIntersect != null && firstIntersect.Value > 0 && firstIntersect < 1)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs the same three steps as OrientedBoxCylinder, but the box is already axis-aligned in
        /// world space. The transformed spine is therefore used directly, and edges come from the
        /// static OrientedBox.GetEdges.
        /// </summary>
        public static bool AlignedBoxCylinder(BoundingBox box, Cylinder cylinder)
        {
            // Check for cyl within box (should hopefully be caught by collision checks)
            if (box.Contains(cylinder.TransformedSpine.Position) == ContainmentType.Contains || box.Contains(cylinder.TransformedSpine.Position + cylinder.TransformedSpine.Direction) == ContainmentType.Contains)
                return true;
            // Check spine for intersection
            var firstIntersect = cylinder.TransformedSpine.Intersects(box);
            if (firstIntersect != null && firstIntersect.Value > 0 && firstIntersect < 1)
                return true;

            // Check edges of cylinder; might not actually be that slow as we don't have to do normalization stuff.
            var edges = OrientedBox.GetEdges(box);
            foreach (var edge in edges)
            {
                firstIntersect = cylinder.GetRayIntersectTime(edge);
                if (firstIntersect != null && firstIntersect.Value > 0 && firstIntersect < 1)
                    return true;
            }
            return false;
        }
        
        public static bool SphereCapsule(Sphere sphere, Capsule capsule)
        {
            // Clamps the sphere centre's projection onto the cylinder spine segment and compares
            // the distance with the summed radii. Example: cylinder spine (0,2,0) to (0,8,0),
            // Radius 2, sphere at (0,12,0) with radius 1. Time 10/6 clamps to 1, giving point
            // (0,8,0), and squared distance 16 is not below 9, so the result is false.
            var transCyl = capsule.TransformedCylinderSpine;
            var closestTime = GeomtricHelper.FindClosestPoint(transCyl, sphere.Position);
            closestTime = GeomtricHelper.Clamp(closestTime, 0, 1);
            var ptOnSpine = transCyl.Position + transCyl.Direction * closestTime;

            var closestToSphere = ptOnSpine - sphere.Position;
            var totalRadiusSquared = sphere.Radius + capsule.Radius;
            totalRadiusSquared *= totalRadiusSquared;
            return closestToSphere.LengthSquared() < totalRadiusSquared;
        }

        public static bool OrientedBoxCapsule(OrientedBox box, Capsule capsule)
        {
            // The world spine is moved into box space and wrapped in a temporary capsule with an
            // identity transform, so its end spheres can be tested against box.Box directly.
            var transformedRay = GeomtricHelper.Transform(capsule.TransformedSpine, Matrix.Invert(box.Transform));
            var tempCapsule = new Capsule(transformedRay, capsule.Radius);
            // Check start/end points
            var sphere = tempCapsule.StartSphere.ToXnaSphere();
            var sphere2 = tempCapsule.EndSphere.ToXnaSphere();
            if (sphere.Intersects(box.Box) || sphere2.Intersects(box.Box)) return true;
            // The body test takes the world-space cylinder and the original box, because
            // OrientedBoxCylinder does its own move into box space.
            return OrientedBoxCylinder(box, capsule.TransformedCylinderBody);
        }

        public static bool AlignedBoxCapsule(BoundingBox box, Capsule capsule)
        {
            // Check start/end points
            var sphere = capsule.TransformedStartSphere.ToXnaSphere();
            var sphere2 = capsule.TransformedEndSphere.ToXnaSphere();
            if (sphere.Intersects(box) || sphere2.Intersects(box)) return true;
            return AlignedBoxCylinder(box, capsule.TransformedCylinderBody);
        }

        public static bool CylinderCapsule(Cylinder cylinder, Capsule capsule)
        {
            // The end spheres are checked first, and the cylinder-cylinder test runs only when
            // both miss.
            return SphereCylinder(capsule.TransformedStartSphere, cylinder) ||
                SphereCylinder(capsule.TransformedEndSphere, cylinder) ||
                CylinderCylinder(cylinder, capsule.TransformedCylinderBody);
        }

        public static bool CapsuleCapsule(Capsule capsule1, Capsule capsule2)
        {
            // Uses the cylinder spines, whose ends are the end sphere centres, so the capsules
            // overlap when the closest points of the two segments are nearer than the summed
            // radii.
            var ray1 = capsule1.TransformedCylinderSpine;
            var ray2 = capsule2.TransformedCylinderSpine;
            var time1 = 0.0f;
            var time2 = 0.0f;
            FindClosestSpineTimes(ray1, ray2, ref time1, ref time2);

            // Clamp the lines to be [0,1], since the rays are infinite
            time1 = GeomtricHelper.Clamp(time1, 0, 1);
            time2 = GeomtricHelper.Clamp(time2, 0, 1);
            // Each time is clamped on its own, so a segment end stands in for a closest point that
            // falls past it. Example: radii 1 and 1 with points 1.5 apart give 2.25 < 4, which is
            // true.
            var ptOnRay1 = ray1.Position + ray1.Direction * time1;
            var ptOnRay2 = ray2.Position + ray2.Direction * time2;
            var difference = ptOnRay2 - ptOnRay1;
            var totalRadius = capsule1.Radius + capsule2.Radius;
            totalRadius *= totalRadius;
            return difference.LengthSquared() < totalRadius;
        }
    }
}
