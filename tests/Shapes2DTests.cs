/*
 * Exercises the 2D shapes Circle, OrientedRectangle and Polygon: point containment under position
 * and rotation, pairwise intersection, segment crossing and bounding radii. Intersection pairs go
 * through AssertIntersects, so each shape's handling of the other is checked in both call orders.
 * Most pairs set a hit against a near miss on either side of the contact distance. OtherShape is
 * an IShape2D that none of the shapes recognise, used to check how each one rejects it.
 */
using System;
using GeometricIntersection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    public class Shapes2DTests
    {
        /// <summary>
        /// A local triangle spanning x -1..1 and y -1..1, reused at various positions and
        /// rotations.
        /// </summary>
        static readonly Vector2[] Triangle = { new Vector2(-1, -1), new Vector2(1, -1), new Vector2(0, 1) };

        /// <summary>
        /// Its members return fixed values; only its type matters to the tests.
        /// </summary>
        class OtherShape : IShape2D
        {
            public Vector2 Position { get; set; }
            public float Rotation { get; set; }
            public float CalculateBoundingRadius() { return 0; }
            public bool ContainsPoint(Vector2 testPoint) { return false; }
            public bool Intersects(IShape2D otherShape) { return false; }
        }

        /// <summary>
        /// Checking both orders means a pair that works only one way round fails the test.
        /// </summary>
        static void AssertIntersects(bool expected, IShape2D shape1, IShape2D shape2)
        {
            Assert.Equal(expected, shape1.Intersects(shape2));
            Assert.Equal(expected, shape2.Intersects(shape1));
        }

        [Fact]
        public void ContainsPointFollowsPositionAndRotation()
        {
            var circle = new Circle(new Vector2(1, 1), 2);
            // The boundary is excluded: (3, 1) lies exactly at radius 2 and counts as outside.
            Assert.True(circle.ContainsPoint(new Vector2(2, 2)));
            Assert.False(circle.ContainsPoint(new Vector2(3, 1)));
            // After UpdateState the centre is (10, 0), so the earlier inside point no longer
            // counts.
            circle.UpdateState(new Vector2(10, 0), 1);
            Assert.True(circle.ContainsPoint(new Vector2(10.5f, 0)));
            Assert.False(circle.ContainsPoint(new Vector2(2, 2)));

            // The first vector is the full size and the second is the centre. With half-extents 2
            // and 1, local (1.8, 0.8) is inside and (0.8, 1.2) pokes past the half-height.
            var rect = new OrientedRectangle(new Vector2(4, 2), new Vector2(1, 0), MathHelper.Pi / 6);
            Vector2 inside = rect.Position + GeomtricHelper.Rotate(new Vector2(1.8f, 0.8f), rect.Rotation);
            Vector2 outside = rect.Position + GeomtricHelper.Rotate(new Vector2(0.8f, 1.2f), rect.Rotation);
            Assert.True(rect.ContainsPoint(inside));
            Assert.False(rect.ContainsPoint(outside));
            // Unturned, (3, 0) sits exactly on the right edge at local x 2, and edges count as
            // outside.
            Assert.False(new OrientedRectangle(new Vector2(4, 2), new Vector2(1, 0), 0).ContainsPoint(new Vector2(3, 0)));
            Polygon asPolygon = rect.ToPolygon();
            Assert.True(asPolygon.ContainsPoint(inside));
            Assert.False(asPolygon.ContainsPoint(outside));

            var polygon = new Polygon(new[] { Vector2.Zero, new Vector2(2, 0), new Vector2(0, 2) }, new Vector2(5, 5), MathHelper.PiOver2);
            // Vertices are rotated a quarter turn and then moved: local (2, 0) becomes (0, 2) +
            // (5, 5) = (5, 7), and (0, 2) becomes (3, 5).
            Vector2[] world = polygon.GetTransformedVerices();
            Near.Equal(new Vector2(5, 5), world[0]);
            Near.Equal(new Vector2(5, 7), world[1]);
            Near.Equal(new Vector2(3, 5), world[2]);
            Assert.True(polygon.ContainsPoint(new Vector2(4.5f, 5.5f)));
            // The hypotenuse from (5, 7) to (3, 5) is the line y - x = 2; this point has y - x =
            // 3, so it lies outside.
            Assert.False(polygon.ContainsPoint(new Vector2(3.5f, 6.5f)));
        }

        [Fact]
        public void EveryPairIntersectsInBothOrders()
        {
            var circle = new Circle(Vector2.Zero, 1);
            AssertIntersects(true, circle, new Circle(new Vector2(1.5f, 0), 1));
            // Centres 2 apart with radii of 1 only touch, and touching counts as no intersection.
            AssertIntersects(false, circle, new Circle(new Vector2(2, 0), 1));

            // A square turned 45 degrees reaches sqrt(2) from its centre along x.
            AssertIntersects(true, circle, new OrientedRectangle(new Vector2(2, 2), new Vector2(1.8f, 0), MathHelper.PiOver4));
            AssertIntersects(false, circle, new OrientedRectangle(new Vector2(2, 2), new Vector2(3, 0), MathHelper.PiOver4));

            // Only an edge of this triangle crosses the circle: no vertex inside, centre outside.
            var wide = new[] { new Vector2(-5, 0.5f), new Vector2(5, 0.5f), new Vector2(0, 5) };
            AssertIntersects(true, circle, new Polygon(wide));
            AssertIntersects(false, circle, new Polygon(wide, new Vector2(0, 1), 0));

            var square = new OrientedRectangle(new Vector2(2, 2));
            // The turned square's corner reaches 2.2 - 1.41 ≈ 0.79, inside the unturned half-width
            // of 1. Moved to 2.6, it stops at 1.19.
            AssertIntersects(true, square, new OrientedRectangle(new Vector2(2, 2), new Vector2(2.2f, 0), MathHelper.PiOver4));
            AssertIntersects(false, square, new OrientedRectangle(new Vector2(2, 2), new Vector2(2.6f, 0), MathHelper.PiOver4));

            // At x 1.5 the triangle's left edge crosses x = 1 inside the square. Turned a quarter
            // and moved to 2.5, its nearest vertex sits at x 1.5, outside.
            AssertIntersects(true, square, new Polygon(Triangle, new Vector2(1.5f, 0), 0));
            AssertIntersects(false, square, new Polygon(Triangle, new Vector2(2.5f, 0), MathHelper.PiOver2));

            var big = new Polygon(new[] { new Vector2(-3, -3), new Vector2(3, -3), new Vector2(3, 3), new Vector2(-3, 3) });
            // Wholly inside, then crossing an edge.
            AssertIntersects(true, big, new Polygon(Triangle, new Vector2(0.5f, 0.5f), 1));
            // At (3.5, 0) the vertex (2.5, -1) lies inside the big square and the rest lies
            // outside.
            AssertIntersects(true, big, new Polygon(Triangle, new Vector2(3.5f, 0), 0));
            AssertIntersects(false, big, new Polygon(Triangle, new Vector2(5, 5), 0));
        }

        [Fact]
        public void AnotherShapeTypeThrows()
        {
            var other = new OtherShape();
            // The exception type differs by shape, so each shape is asserted separately.
            Assert.Throws<NotImplementedException>(() => new Circle().Intersects(other));
            Assert.Throws<NotSupportedException>(() => new OrientedRectangle(Vector2.One).Intersects(other));
            Assert.Throws<NotImplementedException>(() => new Polygon(Triangle).Intersects(other));
        }

        [Fact]
        public void SegmentsCrossOnlyWhenEachSplitsTheOther()
        {
            var diagonal = RaySegment2.FromStartEnd(Vector2.Zero, new Vector2(2, 2));
            // The two segments cross at (1, 1), the midpoint of both.
            Assert.True(diagonal.Intersects(RaySegment2.FromStartEnd(new Vector2(0, 2), new Vector2(2, 0))));
            Assert.False(diagonal.Intersects(RaySegment2.FromStartEnd(new Vector2(3, 0), new Vector2(3, 5))));
            // This segment crosses the diagonal's line beyond the diagonal's end; the last only touches it.
            Assert.False(diagonal.Intersects(RaySegment2.FromStartEnd(new Vector2(0, 6), new Vector2(6, 0))));
            // Its start lies on the diagonal, and touching at an endpoint does not count as
            // crossing.
            Assert.False(diagonal.Intersects(RaySegment2.FromStartEnd(new Vector2(1, 1), new Vector2(3, 0))));

            // The result is the unclamped parameter from start to end: (2, 0)·(2, 2) / 8 = 0.5,
            // and (4, 4) gives 16 / 8 = 2.
            Assert.Equal(0.5f, diagonal.FindClosestPoint(new Vector2(2, 0)), 1e-5f);
            Assert.Equal(2f, diagonal.FindClosestPoint(new Vector2(4, 4)), 1e-5f);
            Near.Equal(new Vector2(1, 1), diagonal.GetPoint(0.5f));
        }

        [Fact]
        public void BoundingRadiusCoversTheShape()
        {
            // The radius is half the diagonal, √(3² + 4²) = 5, regardless of position and
            // rotation.
            Assert.Equal(5f, new OrientedRectangle(new Vector2(6, 8), new Vector2(100, 100), 1).CalculateBoundingRadius(), 1e-5f);
            // For a polygon, the radius is the distance to the vertex farthest from its local
            // origin, here (-3, 4).
            Assert.Equal(5f, new Polygon(new[] { new Vector2(1, 0), new Vector2(-3, 4), new Vector2(0, -2) }).CalculateBoundingRadius(), 1e-5f);
        }
    }
}
