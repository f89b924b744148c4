/*
 * Builds a 24-sided cone mesh: the first loop adds three vertices per rim step (tip and rim point
 * with a side normal, then the rim point again facing down), the second loop joins them into side
 * and base triangles by index, and InitializePrimitive runs only after all of them are added.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Primitives3D
{
    public class ConePrimitive : GeometricPrimitive
    {
        public ConePrimitive(GraphicsDevice graphicsDevice)
            : this(graphicsDevice, 1)
        {
        }

        public ConePrimitive(GraphicsDevice graphicsDevice, float size)
        {
            int tessellation = 24;
            // The base sits at -size/4 and the tip at 3·size/4, so a size-1 cone spans y from
            // -0.25 to 0.75 with radius 0.5.
            float baseHeight = -size / 4, angleStep = (float)System.Math.PI * 2 / tessellation, halfWidth = size / 2;
            float angle;
            float x, z;
            Vector3 topPoint = new Vector3(0, size + baseHeight, 0);
            for (int i = 0; i < tessellation; i++)
            {
                angle = i * angleStep;
                x = (float)System.Math.Cos(angle) * halfWidth;
                z = (float)System.Math.Sin(angle) * halfWidth;
                Vector3 currentPoint = new Vector3(x, baseHeight, z);
                Vector3 baseToTip = topPoint - currentPoint;
                // The double cross product gives a normal square to the slant line and pointing
                // outward and up; for size 1 at angle 0 it is (0.5, 0.25, 0) before normalizing.
                Vector3 slantNormal = Vector3.Normalize(Vector3.Cross(Vector3.Cross(baseToTip, Vector3.Up), baseToTip));
                Vector3 right = Vector3.Normalize(Vector3.Cross(slantNormal, new Vector3(1, 1, 0)));
                Vector3 forward = Vector3.Normalize(Vector3.Cross(slantNormal, right));
                AddVertex(topPoint, slantNormal, Vector3.Forward, Vector3.Right, new Vector2(1, 1), new Color(.4f,.4f,.4f,.4f));
                AddVertex(currentPoint, slantNormal, Vector3.Forward, Vector3.Right, new Vector2(1, 1), Color.Transparent);
                AddVertex(currentPoint, Vector3.Down, Vector3.Forward, Vector3.Right, new Vector2(1, 1), Color.Transparent);
            }

            for (ushort i = 0; i < CurrentVertex; i += 3)
            {
                AddIndex(i);
                AddIndex((ushort)(i + 1));
                // Side triangle: this step's tip and rim plus the next step's slant rim vertex;
                // the modulo sends the last step (i = 69) back to vertex 1.
                AddIndex((ushort)((i + 4) % CurrentVertex));
                //Bottom Circle Indices
                ushort nextBottom = (ushort)((i + 5) % CurrentVertex);
                // The base is a fan around vertex 2; it stops at the step whose next bottom vertex
                // wraps back to 2.
                if (nextBottom != 2)
                {
                    AddIndex((ushort)(i + 2));
                    AddIndex(2);
                    AddIndex(nextBottom);
                }
            }
            // Create the primitive object.
            InitializePrimitive(graphicsDevice);
        }
    }
}
