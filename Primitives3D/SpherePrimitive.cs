/*
 * Builds a sphere of diameter size centred on the origin: a top pole, 11 rings of 24 vertices, and
 * a bottom pole, 266 vertices in all. These are joined into triangles by two pole fans and bands
 * between the rings, then uploaded. The first AddVertex overload is used, so the mesh lives in the
 * first vertex array.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace Primitives3D
{
    public class SpherePrimitive : GeometricPrimitive
    {
        /// <summary>
        /// The default size of 1 gives a radius of 0.5.
        /// </summary>
        public SpherePrimitive(GraphicsDevice graphicsDevice) : this(graphicsDevice, 1)
        {
        }
        public SpherePrimitive(GraphicsDevice graphicsDevice, float size)
        {
            Vector3 circlePos;
            circlePos = new Vector3();


            int circleLines = 24;
            // 24 segments make each step 15 degrees, both around the sphere and down from the
            // pole.
            float circleAngle = MathHelper.TwoPi / circleLines;
            float rad = size / 2.0f;
            // The top pole is vertex 0.
            AddVertex(new Vector3(0, rad, 0), Vector3.Up, Vector3.Up, Vector3.Right, new Vector2((float)0.5, rad + 0.5f));

            // Create rings of vertices at progressively lower latitudes.
            for (int i = 1; i < circleLines / 2; i++)
            {
                // i runs from 1 to 11, giving latitudes from 75 to -75 degrees, so the rings never
                // land on the poles.
                float latitude = MathHelper.PiOver2 - i * circleAngle;

                float y = (float)Math.Sin(latitude);
                float r = (float)Math.Cos(latitude);

                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < circleLines; j++)
                {
                    float longitude = j * circleAngle;

                    circlePos.X = (float)Math.Cos(longitude) * r;
                    circlePos.Y = y;
                    circlePos.Z = (float)Math.Sin(longitude) * r;
                    Vector3 tangent = Vector3.Normalize(Vector3.Cross(circlePos, new Vector3(circlePos.X, circlePos.Y, 0)));
                    Vector3 biNormal = Vector3.Normalize(Vector3.Cross(circlePos, tangent));
                    // The unit-sphere point serves as the normal and is scaled by rad for the
                    // position. Ring i, vertex j lands at index (i-1)*24 + j + 1.
                    AddVertex(circlePos * rad, circlePos, Vector3.Up, Vector3.Right, new Vector2((float)0.5, (float)0.5) + new Vector2(circlePos.X * rad, circlePos.Y * rad) );
                }
            }

            // The bottom pole is the last vertex, index 265.
            AddVertex(new Vector3(0, -rad, 0), Vector3.Down, Vector3.Up, Vector3.Right, new Vector2((float)0.5, (float)0.5) + new Vector2(0, -rad));

            // Create a fan connecting the bottom vertex to the bottom latitude ring.
            for (int i = 0; i < circleLines; i++)
            {
                // CurrentVertex is 266 here, so the fan centres on 265 and walks the last ring
                // from 264 down to 241. For i = 23, the third index wraps back to 264.
                AddIndex((ushort)(CurrentVertex - 1));
                AddIndex((ushort)(CurrentVertex - 2 - (i)));
                AddIndex((ushort)(CurrentVertex - 2 - ((i + 1) % circleLines)));
            }

            // Fill the sphere body with triangles joining each pair of latitude rings.
            for (int i = 0; i < circleLines / 2 - 2; i++)
            {
                for (int j = 0; j < circleLines; j++)
                {
                    int nextJ = (j + 1) % circleLines;

                    AddIndex((ushort)(i * circleLines + nextJ + 1));
                    AddIndex((ushort)(i * circleLines + j + 1));
                    AddIndex((ushort)((i + 1) * circleLines + j + 1));

                    AddIndex((ushort)((i + 1) * circleLines + nextJ + 1));
                    AddIndex((ushort)(i * circleLines + nextJ + 1));
                    AddIndex((ushort)((i + 1) * circleLines + j + 1));
                }
            }

            // Create a fan connecting the top vertex to the top latitude ring.
            for (int i = 0; i < circleLines; i++)
            {
                // The first ring is vertices 1 to 24, and the last triangle wraps from 24 back to
                // 1.
                AddIndex(0);
                AddIndex((ushort)(i + 1));
                AddIndex((ushort)((i + 1) % circleLines + 1));
            }
            // The two fans add 72 indices each and the ten bands add 1440, giving 1584 indices in
            // all.
            InitializePrimitive(graphicsDevice);
        }

    }
}
