/*
 * 2D shape contract: position and rotation, bounding radius, point containment, and intersection
 * against another shape.
 */
namespace GeometricIntersection
{
    public interface IShape2D
    {
        Microsoft.Xna.Framework.Vector2 Position { get; set; }

        float Rotation { get; set; }

        float CalculateBoundingRadius();

        bool ContainsPoint(Microsoft.Xna.Framework.Vector2 testPoint);

        bool Intersects(IShape2D otherShape);
    }
}
