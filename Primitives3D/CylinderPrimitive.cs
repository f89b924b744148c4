/*
 * Builds a 24-sided cylinder mesh with four vertices per rim step: top cap, top of wall, bottom of
 * wall and bottom cap. Caps and wall get separate copies so each keeps its own normal and texture
 * mapping. The index loop then fans each cap and joins neighbouring steps into wall quads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Primitives3D
{
	public class CylinderPrimitive : GeometricPrimitive
	{
        public CylinderPrimitive(GraphicsDevice graphicsDevice)
			: this(graphicsDevice, 1)
		{
		}

		public CylinderPrimitive(GraphicsDevice graphicsDevice, float size)
		{
            int tessellation = 24;
			float halfHeight = size / 2, angleStep = (float)System.Math.PI * 2 / tessellation, halfWidth = size / 2;
			float angle;
			float x, z;

			for(int i = 0; i < tessellation; i++)
			{
				angle = i * angleStep;
				x = (float)System.Math.Cos(angle) * halfWidth;
				z = (float)System.Math.Sin(angle) * halfWidth;
				// Cap texture coordinates are x + 0.5 and z + 0.5, which fill 0 to 1 only when
				// size is 1.
				AddVertex(new Vector3(x, halfHeight, z), Vector3.Up, Vector3.Forward, Vector3.Right, new Vector2(x + .5f, z + .5f));
				AddVertex(new Vector3(x, halfHeight, z), new Vector3(x, 0, z), Vector3.Up, Vector3.Right, new Vector2(x + .5f, halfHeight + .5f));
				AddVertex(new Vector3(x, -halfHeight, z), new Vector3(x, 0, z), Vector3.Up, Vector3.Right, new Vector2(x + .5f, -halfHeight + .5f));
				AddVertex(new Vector3(x, -halfHeight, z), Vector3.Down, Vector3.Forward, Vector3.Right, new Vector2(x + .5f, z + .5f));
			}

			for (ushort i = 0; i < CurrentVertex; i += 4)
			{
				//Top Circle Indices
				ushort tmp = (ushort)((i + 4) % CurrentVertex);
				// The top cap fans around vertex 0; the last step, which would wrap back to 0,
				// adds nothing.
				if (tmp != 0)
				{
					AddIndex(i);
					AddIndex(tmp);
					AddIndex(0);
				}
				//Wall Indices
                tmp = (ushort)((i + 5) % CurrentVertex);
                // Two triangles join this step's wall edge (i+1, i+2) to the next step's (i+5,
                // i+6).
                AddIndex((ushort)(i + 1));
				AddIndex((ushort)(i + 2));
                AddIndex(tmp);
				AddIndex(tmp);
				AddIndex((ushort)(i + 2));
				AddIndex((ushort)((i + 6) % CurrentVertex));
                //Bottom Circle Indices
				tmp = (ushort)((i + 7) % CurrentVertex);
				if (tmp != 3)
				{
					AddIndex((ushort)(i + 3));
					AddIndex(3);
					AddIndex(tmp);
				}
			}
			// Create the primitive object.
			InitializePrimitive(graphicsDevice);
		}
	}
}
