/*
 * Tests the 3D shapes Sphere, OrientedBox, Cylinder and Capsule: containment through each shape's
 * Transform, ray hit times, pairwise intersection, bounding radii and closest points. Most shapes
 * are built along local y and placed by a Transform. AlongX lays them along world x, and
 * CylinderAlongX and CapsuleAlongX raise them so that one height sets the gap to a shape below.
 * Intersection checks set a near hit against a near miss and run both ways through
 * AssertIntersects. Intersections3D's aligned-box helpers are checked against the same placements.
 */
using GeometricIntersection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class Shapes3DTests
    {
        /// <summary>
        /// A quarter turn about z: local y becomes world -x, so a y-aligned shape lies along x.
        /// </summary>
        static readonly Matrix AlongX = Matrix.CreateRotationZ(MathHelper.PiOver2);
        /// <summary>
        /// A small arbitrary tilt, so the parallel cases are not also axis-aligned.
        /// </summary>
        static readonly Matrix SharedRotation = Matrix.CreateRotationZ(0.1f) * Matrix.CreateRotationX(0.07f);

        static void AssertIntersects(bool expected, IShape3D shape1, IShape3D shape2)
        {
            Assert.Equal(expected, shape1.Intersects(shape2));
            Assert.Equal(expected, shape2.Intersects(shape1));
        }

        /// <summary>A 4 long cylinder of radius 1 along x, raised to height z.</summary>
        static Cylinder CylinderAlongX(float z)
        {
            // The length is end to end, so the cylinder spans x -2 to 2.
            return new Cylinder(4, 1) { Transform = AlongX * Matrix.CreateTranslation(0, 0, z) };
        }

        /// <summary>A 6 long capsule of radius 1 along x, raised to height z.</summary>
        static Capsule CapsuleAlongX(float z)
        {
            // The length 6 includes both end spheres, leaving a core segment from -2 to 2.
            return new Capsule(6, 1) { Transform = AlongX * Matrix.CreateTranslation(0, 0, z) };
        }

        [Fact]
        public void ContainsPointThroughTransform()
        {
            var sphere = new Sphere(2) { Transform = Matrix.CreateTranslation(1, 2, 3) };
            // The boundary is excluded: (1, 2, 5) is exactly radius 2 from the centre.
            Assert.True(sphere.ContainsPoint(new Vector3(1, 2, 4.5f)));
            Assert.False(sphere.ContainsPoint(new Vector3(1, 2, 5)));

            // Local x turns to world y, local y to world -x: the box spans x 8..12, y -1..1, z -3..3.
            var box = new OrientedBox(new Vector3(2, 4, 6), AlongX * Matrix.CreateTranslation(10, 0, 0));
            Assert.True(box.ContainsPoint(new Vector3(11.5f, 0, 2.5f)));
            Assert.False(box.ContainsPoint(new Vector3(10, 1.5f, 0)));

            var cylinder = CylinderAlongX(5);
            // The cylinder spans x -2..2 at height 5, so x 2.5 is past an end and z 6.5 is past
            // the radius.
            Assert.True(cylinder.ContainsPoint(new Vector3(1.9f, 0, 5.5f)));
            Assert.False(cylinder.ContainsPoint(new Vector3(2.5f, 0, 5)));
            Assert.False(cylinder.ContainsPoint(new Vector3(0, 0, 6.5f)));

            var capsule = new Capsule(6, 1) { Transform = Matrix.CreateTranslation(0, 5, 0) };
            // The core segment runs from y 3 to 7 and the tip is at 8. (0, 7.9, 0) is 0.9 from the
            // core's end, while (0.9, 7.9, 0) is √1.62 ≈ 1.27 away.
            Assert.True(capsule.ContainsPoint(new Vector3(0, 7.9f, 0)));
            Assert.True(capsule.ContainsPoint(new Vector3(0.9f, 5, 0)));
            Assert.False(capsule.ContainsPoint(new Vector3(0.9f, 7.9f, 0)));
            Assert.False(capsule.ContainsPoint(new Vector3(0, 8.5f, 0)));
        }

        [Fact]
        public void RayHitsGiveTheFirstTimeAndMissesGiveNull()
        {
            var forward = new Ray(Vector3.Zero, Vector3.UnitZ);
            var beside = new Ray(new Vector3(3, 0, 0), Vector3.UnitZ);
            IShape3D[] shapes =
            {
                new Sphere(new Vector3(0, 0, 5), 1),
                new OrientedBox(new Vector3(2, 2, 2), Matrix.CreateRotationY(MathHelper.PiOver4) * Matrix.CreateTranslation(0, 0, 10)),
                new Cylinder(4, 1) { Transform = Matrix.CreateTranslation(0, 0, 5) },
                new Capsule(6, 1) { Transform = Matrix.CreateTranslation(0, 0, 5) },
            };
            // Along +z the ray first reaches the sphere's near side at z 4 and the turned cube's
            // lower edge at 10 - √2. It reaches the cylinder and capsule sides at z 4, one below
            // their axis at z 5.
            float[] times = { 4, 10 - (float)System.Math.Sqrt(2), 4, 4 };
            for (int i = 0; i < shapes.Length; i++)
            {
                Near.Equal(times[i], shapes[i].GetRayIntersectTime(forward));
                // The ray at x 3 passes beside every shape, so each must return null.
                Assert.Null(shapes[i].GetRayIntersectTime(beside));
            }

            // Through a cap, and through an end sphere.
            Near.Equal(3, shapes[2].GetRayIntersectTime(new Ray(new Vector3(0, 5, 5), -Vector3.UnitY)));
            Near.Equal(7, shapes[3].GetRayIntersectTime(new Ray(new Vector3(0, 10, 5), -Vector3.UnitY)));
        }

        [Fact]
        public void RaysPointingAwayMissAndRaysFromInsideGiveTheForwardExit()
        {
            var away = new Ray(new Vector3(5, 0, 0), Vector3.UnitX);
            // The shape lies behind the start of a ray pointing away, so it is not reported as a
            // hit.
            Assert.Null(new Cylinder(4, 1).GetRayIntersectTime(away));
            Assert.Null(new Capsule(6, 1).GetRayIntersectTime(away));
            // From the centre, the result is the forward exit through the side at x 1.
            Near.Equal(1, new Cylinder(4, 1).GetRayIntersectTime(new Ray(Vector3.Zero, Vector3.UnitX)));
        }

        [Fact]
        public void EveryPairIntersectsInBothOrders()
        {
            var sphere = new Sphere(1);
            // Spheres exactly 2 apart only touch, which counts as no intersection.
            AssertIntersects(true, sphere, new Sphere(new Vector3(1.5f, 0, 0), 1));
            AssertIntersects(false, sphere, new Sphere(new Vector3(2, 0, 0), 1));

            // A cube turned 45 degrees reaches sqrt(2) from its centre along x; unturned it would miss.
            var turned = Matrix.CreateRotationY(MathHelper.PiOver4);
            var box = new OrientedBox(new Vector3(2, 2, 2), turned * Matrix.CreateTranslation(5, 0, 0));
            // The turned cube reaches x 5 + √2 ≈ 6.41, and the spheres' near sides are at 6.2 and
            // 6.6.
            AssertIntersects(true, new Sphere(new Vector3(7.2f, 0, 0), 1), box);
            AssertIntersects(false, new Sphere(new Vector3(7.6f, 0, 0), 1), box);

            var cylinder = new Cylinder(4, 1);
            // The sphere at z 1.8 reaches down to 0.8, within the radius of 1; at 2.5 it stops at
            // 1.5.
            AssertIntersects(true, new Sphere(new Vector3(0, 0, 1.8f), 1), cylinder);
            AssertIntersects(false, new Sphere(new Vector3(0, 0, 2.5f), 1), cylinder);

            var capsule = new Capsule(6, 1);
            // The capsule's tip is at y 3, and the spheres reach down to y 2.8 and 3.5.
            AssertIntersects(true, new Sphere(new Vector3(0, 3.8f, 0), 1), capsule);
            AssertIntersects(false, new Sphere(new Vector3(0, 4.5f, 0), 1), capsule);

            var cube = new OrientedBox(new Vector3(2, 2, 2));
            // The turned cube's near edge is at 2.2 - √2 ≈ 0.79, within the half-width of 1; at
            // 2.6 it is 1.19.
            AssertIntersects(true, cube, new OrientedBox(new Vector3(2, 2, 2), turned * Matrix.CreateTranslation(2.2f, 0, 0)));
            AssertIntersects(false, cube, new OrientedBox(new Vector3(2, 2, 2), turned * Matrix.CreateTranslation(2.6f, 0, 0)));
            // An edge along z faces an edge along y: between 2.83 and 3.83 apart only their cross axis separates them.
            var edgeOut = new OrientedBox(new Vector3(2, 2, 2), Matrix.CreateRotationZ(MathHelper.PiOver4));
            AssertIntersects(true, edgeOut, new OrientedBox(new Vector3(2, 2, 2), turned * Matrix.CreateTranslation(2.6f, 0, 0)));
            // At 3.2 the turned box's edge starts at 3.2 - √2 ≈ 1.79, past the first box's edge at
            // √2 ≈ 1.41.
            AssertIntersects(false, edgeOut, new OrientedBox(new Vector3(2, 2, 2), turned * Matrix.CreateTranslation(3.2f, 0, 0)));

            // Above the cube, only its top edges reach into the cylinder and the capsule.
            AssertIntersects(true, cube, CylinderAlongX(1.5f));
            // The cylinder's underside sits at 0.5 or 1.5 against the cube's top at 1; the
            // capsule's underside sits at 0.8 or 1.5.
            AssertIntersects(false, cube, CylinderAlongX(2.5f));
            AssertIntersects(true, cube, CapsuleAlongX(1.8f));
            AssertIntersects(false, cube, CapsuleAlongX(2.5f));

            // Crossed axes of radius-1 shapes 1.5 apart overlap, and 2.5 apart they do not.
            AssertIntersects(true, cylinder, CylinderAlongX(1.5f));
            AssertIntersects(false, cylinder, CylinderAlongX(2.5f));
            AssertIntersects(true, cylinder, CapsuleAlongX(1.5f));
            AssertIntersects(false, cylinder, CapsuleAlongX(2.5f));
            AssertIntersects(true, capsule, CapsuleAlongX(1.5f));
            AssertIntersects(false, capsule, CapsuleAlongX(2.5f));

            var aligned = new BoundingBox(-Vector3.One, Vector3.One);
            // The aligned box from -1 to 1 matches the cube above, so the same heights give the
            // same answers.
            Assert.True(Intersections3D.AlignedBoxCylinder(aligned, CylinderAlongX(1.5f)));
            Assert.False(Intersections3D.AlignedBoxCylinder(aligned, CylinderAlongX(2.5f)));
            Assert.True(Intersections3D.AlignedBoxCapsule(aligned, CapsuleAlongX(1.8f)));
            Assert.False(Intersections3D.AlignedBoxCapsule(aligned, CapsuleAlongX(2.5f)));
        }

        [Fact]
        public void ParallelCylindersAndCapsulesIntersectWhenTheyOverlap()
        {
            // Axes 1 apart overlap and 2.5 apart do not. The end-point constructor from y -1 to 1
            // matches Cylinder(2, 1).
            AssertIntersects(true, new Cylinder(2, 1), new Cylinder(new Vector3(1, -1, 0), new Vector3(1, 1, 0), 1));
            AssertIntersects(false, new Cylinder(2, 1), new Cylinder(new Vector3(2.5f, -1, 0), new Vector3(2.5f, 1, 0), 1));
            AssertIntersects(true, new Capsule(2, 1), new Capsule(new Vector3(1, -1, 0), new Vector3(1, 1, 0), 1));
            AssertIntersects(false, new Capsule(2, 1), new Capsule(new Vector3(2.5f, -1, 0), new Vector3(2.5f, 1, 0), 1));

            // Stacked on one axis line: overlapping, and a gap apart.
            AssertIntersects(true, new Cylinder(2, 1), new Cylinder(new Vector3(0.5f, 0.5f, 0), new Vector3(0.5f, 6, 0), 1));
            AssertIntersects(false, new Cylinder(2, 1), new Cylinder(new Vector3(0.5f, 1.5f, 0), new Vector3(0.5f, 6, 0), 1));

            // Both under one rotation, the second moved in their shared frame.
            Matrix near = Matrix.CreateTranslation(1.5f, 1, 0) * SharedRotation;
            Matrix far = Matrix.CreateTranslation(2.5f, 1, 0) * SharedRotation;
            AssertIntersects(true, new Cylinder(2, 1) { Transform = SharedRotation }, new Cylinder(2, 1) { Transform = near });
            AssertIntersects(false, new Cylinder(2, 1) { Transform = SharedRotation }, new Cylinder(2, 1) { Transform = far });
            // The second capsule's core runs from 2 to 4 at x 1.5, while the first core ends at 1.
            // The closest core points are √(1.5² + 1²) ≈ 1.80 apart, under the radius sum of 2.
            Matrix endToEnd = Matrix.CreateTranslation(1.5f, 3, 0) * SharedRotation;
            AssertIntersects(true, new Capsule(4, 1) { Transform = SharedRotation }, new Capsule(4, 1) { Transform = endToEnd });
            AssertIntersects(false, new Capsule(4, 1) { Transform = SharedRotation }, new Capsule(4, 1) { Transform = far });
        }

        [Fact]
        public void BoundingRadiusOf3DShapes()
        {
            // Measured from the local origin: the far end (1, 4, 0) is √17 away, plus the radius
            // of 1.
            Assert.Equal((float)System.Math.Sqrt(17) + 1, new Capsule(new Vector3(1, 0, 0), new Vector3(1, 4, 0), 1).CalculateBoundingRadius(), 1e-5f);
            // Half the diagonal, √(1 + 4 + 4) = 3; the translation to x 50 does not count.
            Assert.Equal(3f, new OrientedBox(new Vector3(2, 4, 4), Matrix.CreateTranslation(50, 0, 0)).CalculateBoundingRadius(), 1e-5f);
            // The farthest points are on the cap rims, such as (1, 1, 0), √2 from the origin.
            Assert.Equal((float)System.Math.Sqrt(2), new Cylinder(2, 1).CalculateBoundingRadius(), 1e-5f);
            // Off the origin the rim point (-4, -1, 0) is the farthest.
            Assert.Equal((float)System.Math.Sqrt(17), new Cylinder(new Vector3(-3, -1, 0), new Vector3(-3, 1, 0), 1).CalculateBoundingRadius(), 1e-5f);
        }

        [Fact]
        public void CylinderClosestPointOnSideCapsOrInside()
        {
            // The cylinder runs along y from -2 to 2 with radius 1 at z 5. The queries cover
            // points beyond the side, beyond a cap, beyond both, and inside.
            var cylinder = new Cylinder(4, 1) { Transform = Matrix.CreateTranslation(0, 0, 5) };
            Near.Equal(new Vector3(1, 0, 5), cylinder.FindClosestPoint(new Vector3(3, 0, 5)));
            Near.Equal(new Vector3(0.5f, 2, 5), cylinder.FindClosestPoint(new Vector3(0.5f, 4, 5)));
            Near.Equal(new Vector3(1, 2, 5), cylinder.FindClosestPoint(new Vector3(3, 4, 5)));
            // Beyond the cap but within the radius, the point drops straight onto the cap.
            Near.Equal(new Vector3(0, -2, 5.5f), cylinder.FindClosestPoint(new Vector3(0, -3, 5.5f)));
            // Beyond the cap and 3 from the axis, the radial part is cut to 1, giving the rim
            // point (0, -2, 4).
            Near.Equal(new Vector3(0, -2, 4), cylinder.FindClosestPoint(new Vector3(0, -3, 2)));
            // In the cap's plane but outside the radius, the point lands on the rim.
            Near.Equal(new Vector3(1, -2, 5), cylinder.FindClosestPoint(new Vector3(3, -2, 5)));
            // A point inside is its own closest point.
            Near.Equal(new Vector3(0.2f, 0.5f, 5.1f), cylinder.FindClosestPoint(new Vector3(0.2f, 0.5f, 5.1f)));
        }

        [Fact]
        public void CapDiscIntersectsWhenItReachesIntoTheCylinder()
        {
            var cylinder = new Cylinder(4, 1);
            // 1.5 from the axis, a radius of 1 reaches inside the cylinder's radius of 1, while
            // 0.4 falls 0.1 short.
            Assert.True(cylinder.DoesCapIntersect(new Ray(new Vector3(1.5f, 0, 0), Vector3.UnitY), 1));
            Assert.False(cylinder.DoesCapIntersect(new Ray(new Vector3(1.5f, 0, 0), Vector3.UnitY), 0.4f));
            Assert.True(cylinder.DoesCapIntersect(new Ray(new Vector3(0.5f, 1, 0), Vector3.UnitY), 0.1f));
        }

        [Fact]
        public void OrientedBoxClosestPointsAndEdges()
        {
            float distSq;
            var box = new OrientedBox(new Vector3(2, 2, 2), Matrix.CreateRotationZ(MathHelper.PiOver4) * Matrix.CreateTranslation(10, 0, 0));
            // The box's corner edge points along +x at 10 + sqrt(2).
            Vector3 corner = new Vector3(10 + (float)System.Math.Sqrt(2), 0, 0);
            // The corner edge runs along z, so the closest point keeps the query's z of 0.5;
            // subtracting it leaves the corner.
            Near.Equal(corner, box.FindClosestPoint(new Vector3(13, 0, 0.5f), out distSq) - new Vector3(0, 0, 0.5f));
            // distSq is the squared distance, here (13 - 11.41)².
            Assert.Equal((13 - corner.X) * (13 - corner.X), distSq, 1e-4f);
            Near.Equal(new Vector3(10.5f, 0, 0), box.FindClosestPoint(new Vector3(10.5f, 0, 0), out distSq));
            Assert.Equal(0f, distSq);

            // The static overload works in the box's local, untransformed frame: (3, 0.5, -4)
            // clamps to (1, 0.5, -1) at squared distance 2² + 3² = 13.
            Near.Equal(new Vector3(1, 0.5f, -1), OrientedBox.FindClosestPoint(new Vector3(3, 0.5f, -4), box.Box, out distSq));
            Assert.Equal(13f, distSq, 1e-4f);

            float rayScalar;
            Vector3 boxPos;
            // The face nearest the segment wins: here the top face, which the segment crosses at 0.75.
            var moved = new OrientedBox(new Vector3(2, 2, 2), Matrix.CreateTranslation(10, 0, 0));
            Assert.True(moved.FindClosestPoint(new Ray(new Vector3(13, -2, 0), new Vector3(-1, 4, 0)), out rayScalar, out boxPos, out distSq));
            // At 0.75 the segment is at (12.25, 1, 0). The nearest face point is (11, 1, 0), 1.25
            // away, which squared is 1.5625.
            Assert.Equal(0.75f, rayScalar, 1e-4f);
            Near.Equal(new Vector3(11, 1, 0), boxPos);
            Assert.Equal(1.5625f, distSq, 1e-4f);

            // Each edge's Direction spans the whole edge, so Position + Direction is its far
            // corner.
            Ray[] edges = new OrientedBox(new Vector3(2, 4, 6), Matrix.CreateTranslation(10, 0, 0)).GetEdges();
            Assert.Equal(12, edges.Length);
            float total = 0;
            foreach (Ray edge in edges)
            {
                foreach (Vector3 end in new[] { edge.Position, edge.Position + edge.Direction })
                {
                    // Every endpoint is a corner: ±1 from x 10, ±2 in y and ±3 in z.
                    Assert.Equal(1f, System.Math.Abs(end.X - 10), 1e-5f);
                    Assert.Equal(2f, System.Math.Abs(end.Y), 1e-5f);
                    Assert.Equal(3f, System.Math.Abs(end.Z), 1e-5f);
                }
                total += edge.Direction.Length();
            }
            // Each side length occurs on four edges: 4 × (2 + 4 + 6) = 48.
            Assert.Equal(4 * (2 + 4 + 6), total, 1e-4f);
        }
    }
}
