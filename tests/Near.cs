/*
 * Lets geometry tests compare results carrying rounding from rotations and square roots.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Float comparisons within 1e-4 for the shape tests.
    /// </summary>
    public static class Near
    {
        public static void Equal(float expected, float? actual)
        {
            // Fails on null first, so a missed ray hit reports as null rather than throwing on
            // .Value.
            Assert.NotNull(actual);
            Assert.Equal(expected, actual.Value, 1e-4f);
        }

        public static void Equal(Vector2 expected, Vector2 actual)
        {
            // Compares by distance between the vectors rather than per component, and the message
            // shows both values.
            Assert.True(Vector2.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }

        public static void Equal(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");
        }
    }
}
