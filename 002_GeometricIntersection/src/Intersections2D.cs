using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public static class Intersections2D
    {
        //Circle to Circle
        public static bool CircleCircle(Circle circle1, Circle circle2)
        {
            var direction = circle1.Position - circle2.Position;
            // Compared squared to avoid a square root; touching circles (distance equal to the
            // sum) do not count.
            var radiusSqrd = circle1.Radius + circle2.Radius;
            radiusSqrd *= radiusSqrd;

            return direction.LengthSquared() < radiusSqrd;
        }

        //Circle to Oriented Rectangle
        public static bool CircleOrientedRectangle(Circle circle, OrientedRectangle rect)
        {
            var localCenter = circle.Position - rect.Position;
            // Working in the rectangle's local frame turns the closest-point search into a
            // per-axis clamp.
            localCenter = GeomtricHelper.Rotate(localCenter, -rect.Rotation);

            var closestPoint = new Vector2
            {
                X = GeomtricHelper.Clamp(localCenter.X, -rect.HalfDims.X, rect.HalfDims.X),
                Y = GeomtricHelper.Clamp(localCenter.Y, -rect.HalfDims.Y, rect.HalfDims.Y)
            };

            var distanceVector = closestPoint - localCenter;

            // A circle centre inside the rectangle clamps to itself, giving distance zero, which
            // passes for any positive radius.
            return distanceVector.LengthSquared() < circle.RadiusSquared;
        }

        //Circle to Polygon
        public static bool CirclePolygon(Circle circle, Polygon poly)
        {
            //if the circle is inside the polygon there’s an intersection
            if(poly.ContainsPoint(circle.Position))
                return true;

            // Edge i runs from vertex i to vertex i+1, wrapping the last back to 0.
            var vertices = poly.GetTransformedVerices();

            //vertex and edge intersection test
            for(int i = 0; i < vertices.Length; i++)
            {
                int j = i + 1;
                if(j >= vertices.Length)
                    j = 0;

                var m = RaySegment2.FromStartEnd(vertices[i], vertices[j]);

                //vertex test
                if(circle.ContainsPoint(m.EndPoint))
                    return true;

                //closest point on edge test
                var time = m.FindClosestPoint(circle.Position);
                // Only points within the segment are tested; ends are covered by the vertex test,
                // since each vertex is the end point of one edge.
                if(time >= 0.0f && time < 1.0f)
                {
                    if(circle.ContainsPoint(m.GetPoint(time)))
                        return true;
                }
            }

            return false;
        }

        //Oriented Rectangle to Oriented Rectangle
        public static bool OrientedRectangleOrientedRectangle(OrientedRectangle rect1, OrientedRectangle rect2)
        {
            //just convert them into polygons
            return PolygonPolygon(rect1.ToPolygon(), rect2.ToPolygon());
        }

        //Oriented Rectangle to Polygon
        public static bool OrientedRectanglePolygon(OrientedRectangle rect, Polygon poly)
        {
            return PolygonPolygon(rect.ToPolygon(), poly);
        }

        public static bool PolygonPolygon(Polygon poly1, Polygon poly2)
        {
            //can be considered an early out as well, since if they are obvious intersecting we don’t do
            //more processing stuff
            //containment test
            if(poly1.ContainsPoint(poly2.Position) || poly2.ContainsPoint(poly1.Position))
                return true;

            //grab all of the vertices after they’ve been multiplied by their transform
            var worldVertices1 = poly1.GetTransformedVerices();
            var worldVertices2 = poly2.GetTransformedVerices();

            return PolygonPolygon(worldVertices1, worldVertices2);
        }

        /// <summary>
        /// Only detects crossing edges; full containment must be checked by the caller, as the
        /// overload above does.
        /// </summary>
        public static bool PolygonPolygon(Vector2[] worldVertices1, Vector2[] worldVertices2)
        {
            //for each vertex on the first convex hull
            for(int i = 0; i < worldVertices1.Length; i++)
            {
                int j = i + 1;
                if(j >= worldVertices1.Length)
                    j = 0;

                //for each segment of the first convex hull
                //m = ray from vertex[i] to vertex[j]
                var m = RaySegment2.FromStartEnd(worldVertices1[i], worldVertices1[j]);

                //do a raysegment to convex hull test against our second polygon
                if(RaySegment2TransPolygon(m, worldVertices2))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the segment crosses any edge of the given outline.
        /// </summary>
        static bool RaySegment2TransPolygon(RaySegment2 ray, Vector2[] worldVertices)
        {
            //test the segment against each edge of the polygon
            for(int i = 0; i < worldVertices.Length; i++)
            {
                int j = i + 1;
                if(j >= worldVertices.Length)
                    j = 0;

                var n = RaySegment2.FromStartEnd(worldVertices[i], worldVertices[j]);

                if(ray.Intersects(n))
                    return true;
            }

            return false;
        }
    }
}
