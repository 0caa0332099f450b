/*
 * Checks GeomtricHelper's static helpers on vectors, rays and planes whose answers can be worked
 * out by hand: 2D rotation and clamping, closest points between lines, ray–plane hits, projections
 * and orthogonal vectors. Several asserts pin down conventions callers rely on, such as argument
 * order, unclamped line parameters and outputs left untouched on failure.
 */
using GeometricIntersection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class GeomtricHelperTests
    {
        [Fact]
        public void RotateAndClamp()
        {
            // A quarter turn takes (1, 0) to (0, 1), so positive angles turn counter-clockwise.
            Near.Equal(new Vector2(0, 1), GeomtricHelper.Rotate(new Vector2(1, 0), MathHelper.PiOver2));

            // Clamp takes the value, then the upper bound, then the lower: 5 drops to 3 and -1
            // rises to 1.
            Assert.Equal(3f, GeomtricHelper.Clamp(5, 3, 1));
            Assert.Equal(1f, GeomtricHelper.Clamp(-1, 3, 1));
            Assert.Equal(2f, GeomtricHelper.Clamp(2, 3, 1));
        }

        [Fact]
        public void FindClosestPointsGivesTimesAndPointsFromStartTowardEnd()
        {
            float time1 = 0, time2 = 0;
            Vector3 point1 = Vector3.Zero, point2 = Vector3.Zero;
            // Times are fractions of each start-to-end vector. The segments are closest at x = 1
            // and y = 0, which is halfway along both.
            Assert.True(GeomtricHelper.FindClosestPoints(Vector3.Zero, new Vector3(2, 0, 0), new Vector3(1, -1, 1), new Vector3(1, 1, 1),
                ref time1, ref point1, ref time2, ref point2));
            Assert.Equal(0.5f, time1, 1e-5f);
            Assert.Equal(0.5f, time2, 1e-5f);
            Near.Equal(new Vector3(1, 0, 0), point1);
            Near.Equal(new Vector3(1, 0, 1), point2);

            // Skew lines whose closest points lie beyond the first segment's end.
            Assert.True(GeomtricHelper.FindClosestPoints(Vector3.Zero, Vector3.UnitX, new Vector3(3, -1, 2), new Vector3(3, 3, 2),
                ref time1, ref point1, ref time2, ref point2));
            // Times are not clamped to 0..1. The second segment runs from y -1 to 3, so y = 0 sits
            // at 1/4, while the first reaches x = 3 only at time 3.
            Assert.Equal(3f, time1, 1e-5f);
            Assert.Equal(0.25f, time2, 1e-5f);
            Near.Equal(new Vector3(3, 0, 0), point1);
            Near.Equal(new Vector3(3, 0, 2), point2);

            // Parallel lines leave the outputs as they were.
            Assert.False(GeomtricHelper.FindClosestPoints(new Ray(Vector3.Zero, Vector3.UnitY), new Ray(Vector3.One, Vector3.UnitY * 3), ref time1, ref time2));
            // This is still 3 from the previous call, because the parallel case returns false
            // without writing the outputs.
            Assert.Equal(3f, time1);
        }

        [Fact]
        public void RaysPlanesAndProjections()
        {
            var ray = new Ray(Vector3.Zero, Vector3.UnitX);
            // Plane(n, d) holds the points where n·p + d = 0, so d = -2 gives x = 2 and d = 2
            // gives x = -2. A plane behind the ray yields a negative time, and a parallel plane
            // yields null.
            Assert.Equal(2f, GeomtricHelper.InfiniteRayPlaneIntersect(ray, new Plane(Vector3.UnitX, -2)));
            Assert.Equal(-2f, GeomtricHelper.InfiniteRayPlaneIntersect(ray, new Plane(Vector3.UnitX, 2)));
            Assert.Null(GeomtricHelper.InfiniteRayPlaneIntersect(ray, new Plane(Vector3.UnitY, -2)));

            // The position takes the full transform, rotated to (0, 1, 0) and then lifted to z 5,
            // but the direction takes only the rotation.
            Ray moved = GeomtricHelper.Transform(new Ray(Vector3.UnitX, Vector3.UnitY), Matrix.CreateRotationZ(MathHelper.PiOver2) * Matrix.CreateTranslation(0, 0, 5));
            Near.Equal(new Vector3(0, 1, 5), moved.Position);
            Near.Equal(new Vector3(-1, 0, 0), moved.Direction);

            // The scalar is a·b / b·b, here 8 / 16. A zero b yields 0 rather than dividing by
            // zero.
            Assert.Equal(0.5f, GeomtricHelper.GetProjectionScalar(new Vector3(2, 2, 0), new Vector3(4, 0, 0)));
            Assert.Equal(0f, GeomtricHelper.GetProjectionScalar(new Vector3(2, 2, 0), Vector3.Zero));
            // Projection onto a vector ignores that vector's length. Projection onto a plane drops
            // the normal part but ignores D, so it lands in the parallel plane through the origin.
            Assert.Equal(new Vector3(0, 3, 0), GeomtricHelper.ProjectOnto(new Vector3(1, 3, 2), Vector3.UnitY * 2));
            Assert.Equal(new Vector3(1, 3, 0), GeomtricHelper.ProjectOnto(new Vector3(1, 3, 2), new Plane(Vector3.UnitZ, 7)));
            Assert.Equal(1.5f, GeomtricHelper.FindClosestPoint(ray, new Vector3(1.5f, 4, 0)));

            // The normal is not normalised, so distances are scaled by its length: (5 - 3) × 2 =
            // 4.
            Plane plane = GeomtricHelper.CreatePlaneFromPointNormal(new Vector3(0, 0, 3), new Vector3(0, 0, 2));
            Assert.Equal(4f, GeomtricHelper.DistanceToPlane(new Vector3(1, 1, 5), plane));
            // Ray times are clamped to 0..1. A ray of length 4 reaches the plane at z 3 at time
            // 0.75. A ray of length 2 stops short, giving 1, and a ray pointing away gives 0.
            Assert.Equal(0.75f, GeomtricHelper.FindClosestPoint(new Ray(Vector3.Zero, new Vector3(0, 0, 4)), plane));
            Assert.Equal(1f, GeomtricHelper.FindClosestPoint(new Ray(Vector3.Zero, new Vector3(0, 0, 2)), plane));
            Assert.Equal(0f, GeomtricHelper.FindClosestPoint(new Ray(Vector3.Zero, new Vector3(0, 0, -2)), plane));
        }

        [Fact]
        public void RandomOrthoVectorIsOrthogonalEvenWhenAllComponentsAreEqual()
        {
            // For UnitY the exact result is pinned; for (1, 1, 1) only a non-zero, orthogonal
            // result is required.
            Assert.Equal(new Vector3(1, 0, -1), GeomtricHelper.GetRandomOrthoVector(Vector3.UnitY));
            Vector3 ortho = GeomtricHelper.GetRandomOrthoVector(Vector3.One);
            Assert.NotEqual(Vector3.Zero, ortho);
            Assert.Equal(0f, Vector3.Dot(ortho, Vector3.One));
        }
    }
}
