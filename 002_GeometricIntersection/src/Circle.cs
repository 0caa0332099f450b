/*
 * Represents a 2D circle by centre and radius. Rotation is always zero and writes to it are
 * dropped, so only the position moves it.
 */
using System;
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public class Circle : IShape2D
    {
        public Vector2 Position { get; set; }
        public float Radius { get; set; }
        public float RadiusSquared { get { return Radius * Radius; } }

        public float Rotation
        {
            get { return 0; }
            set { }
        }

        public Circle()
            : this(Vector2.Zero, 1)
        {

        }

        public Circle(float radius)
            : this(Vector2.Zero, radius)
        {

        }

        public Circle(Vector2 pos, float radius)
        {
            Position = pos;
            Radius = radius;
        }

        public float CalculateBoundingRadius()
        {
            return Radius;
        }

        public bool ContainsPoint(Vector2 testPoint)
        {
            // The comparison is strict and uses squared lengths, so a point exactly on the rim is
            // outside. Example: radius 2 at the origin and point (2,0) give 4 < 4, which is false.
            return (testPoint - Position).LengthSquared() < RadiusSquared;
        }

        public bool Intersects(IShape2D otherShape)
        {
            // Chooses the Intersections2D test by the other shape's runtime type, and other types
            // throw NotImplementedException.
            if (otherShape is Circle)
                return Intersections2D.CircleCircle(this, (Circle)otherShape);
            else if (otherShape is OrientedRectangle)
                return Intersections2D.CircleOrientedRectangle(this, (OrientedRectangle)otherShape);
            else if (otherShape is Polygon)
                return Intersections2D.CirclePolygon(this, (Polygon)otherShape);
            else
                throw new NotImplementedException();
        }

        /// <summary>
        /// newRotation is ignored, in keeping with the fixed Rotation.
        /// </summary>
        public void UpdateState(Vector2 newPosition, float newRotation)
        {
            Position = newPosition;
        }
    }
}
