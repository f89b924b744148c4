using System;
using Microsoft.Xna.Framework;

namespace MathTools
{
    /// <summary>
    /// Angles in radians, measured from +X toward +Y (clockwise on screen, where y points down).
    /// GetAngleFromVector(Rotate(Vector2.UnitX, a)) gives a back (within -pi..pi).
    /// </summary>
    public static class VectorTools
    {
        public static Vector2 Rotate(Vector2 v, float angle)
        {
            float cos = (float)Math.Cos(angle);
            float sin = (float)Math.Sin(angle);
            return new Vector2(v.X * cos - v.Y * sin, v.X * sin + v.Y * cos);
        }

        public static float GetAngleFromVector(Vector2 v)
        {
            return (float)Math.Atan2(v.Y, v.X);
        }
    }
}
