/*
 * Represents a 2D polygon by local vertices plus a Position and Rotation. World vertices come from
 * rotating each local vertex and then adding Position. ContainsPoint undoes those steps in reverse
 * order before testing the point against the local vertices, so the vertex array is left as given.
 */
using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public class Polygon : IShape2D
    {
        public Vector2[] Vertices { get; set; }

        public Vector2 Position { get; set; }

        public float Rotation { get; set; }

        public Polygon()
            : this(new Vector2[0], Vector2.Zero, 0)
        {

        }

        public Polygon(Vector2[] verts)
            : this(verts, Vector2.Zero, 0)
        {

        }

        public Polygon(Vector2[] verts, Vector2 pos, float rotation)
        {
            Vertices = verts;
            Position = pos;
            Rotation = rotation;
        }

        public float CalculateBoundingRadius()
        {
            // Find the longest radius in local space (rotation does not change lengths)
            var furthestVertex = new Vector2();
            // An empty vertex array gives a bounding radius of zero.
            foreach (Vector2 v in Vertices)
            {
                if (v.LengthSquared() > furthestVertex.LengthSquared())
                    furthestVertex = v;
            }
            return furthestVertex.Length();
        }

        public Vector2[] GetTransformedVerices()
        {
            var points = new Vector2[Vertices.Length];
            for (var ii = 0; ii < Vertices.Length; ++ii)
            {
                points[ii] = GeomtricHelper.Rotate(Vertices[ii], Rotation) + Position;
            }
            return points;
        }

        public bool ContainsPoint(Vector2 testPoint)
        {
            // Put the point into the polygon's space
            testPoint -= Position;
            testPoint = GeomtricHelper.Rotate(testPoint, -Rotation);
            // Even-odd test: j trails i, so each pass checks the edge from the previous vertex,
            // starting with last-to-first. With no vertices the loop is skipped and the result is
            // false.
            var j = Vertices.Length - 1;
            var inside = false;
            for (var i = 0; i < Vertices.Length; ++i)
            {
                // One end strictly below and the other at or above keeps a vertex lying on the
                // line from counting twice. It also makes the two Y values differ, so the division
                // below is safe.
                bool ptIsWithinVerticalRangeOfLine = (Vertices[i].Y < testPoint.Y && Vertices[j].Y >= testPoint.Y) ||
                    (Vertices[j].Y < testPoint.Y && Vertices[i].Y >= testPoint.Y);
                if (ptIsWithinVerticalRangeOfLine)
                {
                    // X of the edge at the point's height, as an offset from vertex i. Example:
                    // edge (0,0) to (2,4) and point (3,2) give 2/4 times 2 = 1, which is left of
                    // 3, so inside flips.
                    var edgeXOffset = (testPoint.Y - Vertices[i].Y) / (Vertices[j].Y - Vertices[i].Y) * (Vertices[j].X - Vertices[i].X);
                    if (Vertices[i].X + edgeXOffset < testPoint.X)
                        inside = !inside;
                }
                j = i;
            }
            return inside;
        }

        public bool Intersects(IShape2D otherShape)
        {
            if (otherShape is Circle)
                return Intersections2D.CirclePolygon((Circle)otherShape, this);
            else if (otherShape is OrientedRectangle)
                return Intersections2D.OrientedRectanglePolygon((OrientedRectangle)otherShape, this);
            else if (otherShape is Polygon)
                return Intersections2D.PolygonPolygon(this, (Polygon)otherShape);
            else
                throw new NotImplementedException();
        }
    }
}
