/*
 * Represents a 2D segment as a start Position and a Direction reaching the end point, so EndPoint
 * is derived and setting it rewrites Direction. Intersects holds when each segment's ends lie
 * strictly on opposite sides of the other's line, so touching or collinear segments do not count.
 */
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public class RaySegment2
    {
        public Vector2 Position { get; set; }
        public Vector2 Direction { get; set; }

        public Vector2 EndPoint { get { return Position + Direction; } set { Direction = value - Position; } }

        public RaySegment2(Vector2 startPoint, Vector2 direction)
        {
            Position = startPoint;
            Direction = direction;
        }

        public static RaySegment2 FromStartEnd(Vector2 startPoint, Vector2 endPoint)
        {
            return new RaySegment2(startPoint, endPoint - startPoint);
        }

        /// <param name="rayScalar">amt percentage along ray. 0 value = init point, 1 = end point</param>
        public Vector2 GetPoint(float rayScalar)
        {
            return Position + Direction * rayScalar;
        }

        public Vector2 GetOrtho90(Vector2 v)
        {
            return new Vector2(-v.Y, v.X);
        }

        public Vector2 GetOrthoN90(Vector2 v)
        {
            return new Vector2(v.Y, -v.X);
        }

        public bool Intersects(RaySegment2 testRay)
        {
            return IntersectsInternal(testRay) && testRay.IntersectsInternal(this);
        }

        private bool IntersectsInternal(RaySegment2 testRay)
        {
            var ortho = GetOrtho90(Direction);
            var endPoint2OtherSpace = testRay.EndPoint - Position;
            var basePt2OtherSpace = testRay.Position - Position;
            // The dot product with the perpendicular gives each end's signed side of this
            // segment's line, and a negative product means the ends are on opposite sides.
            return Vector2.Dot(endPoint2OtherSpace, ortho) * Vector2.Dot(basePt2OtherSpace, ortho) < 0;
        }

        public float FindClosestPoint(Vector2 point)
        {
            // Returns a scalar along Direction, not a point.
            return GeomtricHelper.GetProjectionScalar(point - Position, Direction);
        }
    }
}
