/*
 * 3D shape contract placed by a matrix transform, with bounding radius, containment, ray hit time
 * and intersection.
 */
using Microsoft.Xna.Framework;

namespace GeometricIntersection
{
    public interface IShape3D
    {
        Matrix Transform { get; set; }

        float CalculateBoundingRadius();
        bool ContainsPoint(Vector3 testPoint);

        float? GetRayIntersectTime(Ray ray);
        bool Intersects(IShape3D otherShape);

    }
}
