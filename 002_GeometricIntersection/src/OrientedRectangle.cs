/*
 * Models a rectangle centred on Position, sized by Width and Height and turned by Rotation. Point
 * tests undo the position and rotation, so the check happens in the rectangle's own axis-aligned
 * frame. Intersection hands off to Intersections2D according to the other shape's runtime type,
 * and rectangle cases go through a four-vertex polygon built by ToPolygon.
 */
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public class OrientedRectangle : IShape2D
    {
        //The position of the rectangle
        public Vector2 Position { get; set; }

        //The width of the rectangle
        public float Width { get; set; }

        //The height of the rectangle
        public float Height { get; set; }

        //The dimension of the rectangle
        public Vector2 Dims
        {
            get { return new Vector2(Width, Height); }
            set
            {
                Width = value.X;
                Height = value.Y;
            }
        }

        //The half dimension of the rectangle
        public Vector2 HalfDims
        {
            // Half extents: a 4 by 2 rectangle gives (2, 1), which the circle test uses as its
            // clamp bounds.
            get { return new Vector2(Width * 0.5f, Height * 0.5f); }
        }

        public float Rotation { get; set; }

        #region Constructors

        public OrientedRectangle() : this(Vector2.Zero, Vector2.Zero, 0.0f)
        {
        }

        public OrientedRectangle(Vector2 size) : this(size, Vector2.Zero, 0.0f)
        {
        }

        public OrientedRectangle(Vector2 size, Vector2 pos, float rotation)
        {
            Width = size.X;
            Height = size.Y;
            Position = pos;
            Rotation = rotation;
        }
        #endregion

        public float CalculateBoundingRadius()
        {
            // Distance from the centre to a corner, so a circle of this radius around Position
            // covers the rectangle at any rotation; (2, 1) gives about 2.24.
            return HalfDims.Length();
        }

        //turn a rectangle to a polygon
        public Polygon ToPolygon()
        {
            var vertices = new Vector2[4];
            // Corners are local, around the origin, and run in order around the rectangle; Polygon
            // receives Position and Rotation separately.
            vertices[0] = new Vector2(-Width * 0.5f, -Height * 0.5f);
            vertices[1] = new Vector2(Width * 0.5f, -Height * 0.5f);
            vertices[2] = new Vector2(Width * 0.5f, Height * 0.5f);
            vertices[3] = new Vector2(-Width * 0.5f, Height * 0.5f);

            return new Polygon(vertices, Position, Rotation);
        }

        public bool ContainsPoint(Vector2 testPoint)
        {
            //get the point relative to the rectangle
            testPoint -= Position;
            testPoint = GeomtricHelper.Rotate(testPoint, -Rotation);

            // Comparisons are strict, so a point exactly on an edge counts as outside.
            return (testPoint.X > Width * -0.5f)
                && (testPoint.X < Width * 0.5f)
                && (testPoint.Y > Height * -0.5f)
                && (testPoint.Y < Height * 0.5f);
        }

        public bool Intersects(IShape2D otherShape)
        {
            if(otherShape is Circle)
                return Intersections2D.CircleOrientedRectangle((Circle)otherShape, this);

            if(otherShape is OrientedRectangle)
                return Intersections2D.OrientedRectangleOrientedRectangle(this, (OrientedRectangle)otherShape);

            if(otherShape is Polygon)
                return Intersections2D.OrientedRectanglePolygon(this, (Polygon)otherShape);

            // Any other IShape2D type is rejected.
            throw new System.NotSupportedException();
        }
    }
}
