using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Primitives3D
{
    public class CubePrimitive : GeometricPrimitive
    {        
        //
        // Cube class constructor.
        //
        public CubePrimitive(GraphicsDevice graphicsDevice, byte type)
            : this(graphicsDevice, 1, type)
        {
        }
        private static Vector2[] texCoordBuffer = new Vector2[4];

        /// <summary>
        /// Maps a 1-based tile number to one tile of an 8×8 atlas, row by row, inset 1/1024 on
        /// every edge. Example: tile = 10 gives column 1, row 1, with u and v from about 0.126 to
        /// 0.249. Numbers above 64 land past the last row.
        /// </summary>
        public void GetTexCoords(byte tile)
        {
            texCoordBuffer[0] = new Vector2((tile -1)% 8 * 0.125f + 0.125f / 128, (tile - 1) / 8 * 0.125f + 0.125f / 128);
            texCoordBuffer[1] = new Vector2((tile - 1) % 8 * 0.125f + 0.125f / 128, ((tile - 1) / 8 + 1) * 0.125f - 0.125f / 128);
            texCoordBuffer[2] = new Vector2(((tile - 1) % 8 + 1) * 0.125f - 0.125f / 128, ((tile - 1) / 8 + 1) * 0.125f - 0.125f / 128);
            texCoordBuffer[3] = new Vector2(((tile - 1) % 8 + 1) * 0.125f - 0.125f / 128, (tile - 1) / 8 * 0.125f + 0.125f / 128);
        }
        public CubePrimitive(GraphicsDevice graphicsDevice, float size, byte type)
        {
            
            // Create the geometry, which will be a unit size cube
            // centered at the object space origin.
            Vector3[] normals =
            {
            new Vector3(0, 0, 1),
            new Vector3(0, 0, -1),
            new Vector3(1, 0, 0),
            new Vector3(-1, 0, 0),
            new Vector3(0, 1, 0),
            new Vector3(0, -1, 0),
            };
            // All six faces read the same four coordinates, so one tile covers the whole cube.
            GetTexCoords(type);
            foreach (Vector3 normal in normals)
            {
                // Get two vectors perpendicular to the face normal and to each other.
                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);

                // Six indices (two triangles) per face.
                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 1);
                AddIndex(CurrentVertex + 2);

                AddIndex(CurrentVertex);
                AddIndex(CurrentVertex + 2);
                AddIndex(CurrentVertex + 3);

                // Four vertices per face.
                AddVertex((normal - side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, texCoordBuffer[0]);
                AddVertex((normal - side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, texCoordBuffer[1]);
                AddVertex((normal + side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, texCoordBuffer[2]);
                AddVertex((normal + side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, texCoordBuffer[3]);
            }
            InitializePrimitive(graphicsDevice);
        }
    }
}
