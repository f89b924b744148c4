/*
 * Builds two meshes on the GeometricPrimitive base: a capsule made of two hemispheres pulled apart
 * by a middle length, and a cube whose triangles are wound the opposite way to the box faces in
 * ProcessedCubeShape. Each constructor passes vertices to AddVertex, refers to them by position
 * through AddIndex, and ends with InitializePrimitive, so all geometry is added before that call.
 * The index arithmetic depends on the exact order in which the vertices were added.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Primitives3D
{
    /// <summary>
    /// GeometricPrimitive class for drawing pills.
    /// </summary>
    public class PillPrimitive : GeometricPrimitive
    {
		/// <summary>
		/// Uses a middle length of 1 and a radius of 0.5, so the pill is 2 units tall from pole to
		/// pole.
		/// </summary>
		public PillPrimitive( GraphicsDevice graphicsDevice )
            : this(graphicsDevice, 1f, 0.5f)
        { }

        /// <summary>
        /// Constructs a new pill primitive.
        /// </summary>
        /// <param name="graphicsDevice">Graphics device.</param>
        /// <param name="size">Length of the middle section.</param>
        /// <param name="radius">Pill radius.</param>
        public PillPrimitive(GraphicsDevice graphicsDevice, float size, float radius)
        {
            // Each ring has 24 vertices and the capsule has 12 rings, giving 24 * 12 + 2 poles =
            // 290 vertices; phystep below is 2π / 24, or 15 degrees, for both latitude and
            // longitude.
            const int tesselation = 24;

Vector3 normal = new Vector3();

            // North pole.
            float latitude = MathHelper.PiOver2;
            float longitude = 0;

float phystep = MathHelper.TwoPi / tesselation;

// Upper hemisphere vertices move up by half the middle length and lower ones move down by the same
// amount, so the gap between them becomes the cylindrical part.
Vector3 transl = new Vector3(0, size/2,0);

            // Index 0, which the north cap relies on. Texture coordinates here and below are the
            // vertex's X and Y plus 0.5, a flat projection; with the defaults this pole gets V =
            // 0.5 + 0.5 + 0.5 = 1.5.
            AddVertex( new Vector3(0, radius + size/2,0), Vector3.Up, Vector3.Up, Vector3.Right,new Vector2(0.5f, 0.5f + radius + size/2)); 

            // Rings 1 to 6 run from 75 degrees down to 0, so the last of them lies on the upper
            // equator.
            for (int i = 1; i <= tesselation/4; i++)
            {
                latitude = MathHelper.PiOver2 - i * phystep;

                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);

                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < tesselation; j++)
                {
                    longitude = j * phystep;

                    float dx = (float)Math.Cos(longitude) * dxz;
                    float dz = (float)Math.Sin(longitude) * dxz;

                    normal.X = dx;
                    normal.Y = dy;
                    normal.Z = dz;

                    Vector2 texcoord = new Vector2((normal * radius + transl).X,(normal * radius + transl).Y)  + new Vector2(0.5f, 0.5f);

                    Vector3 u = Vector3.Normalize(Vector3.Cross(normal, new Vector3(1,1,0)));
                    Vector3 v = Vector3.Normalize(Vector3.Cross(normal, u));
                                 
                                            
                    AddVertex(normal*radius + transl, normal, Vector3.Up, Vector3.Right, texcoord);
                }
            }

            // Middle
            for (int i = tesselation / 4; i < tesselation/2; i++)
            {
                // i starts at 6 again, so the equator ring is emitted a second time, now shifted
                // down. The band between the two equator rings forms the cylinder side, and this
                // loop adds 6 rings from 0 to -75 degrees.
                latitude = MathHelper.PiOver2 - i * phystep;
                
                float dy = (float)Math.Sin(latitude);
                float dxz = (float)Math.Cos(latitude);

                // Create a single ring of vertices at this latitude.
                for (int j = 0; j < tesselation; j++)
                {
                    longitude = j * phystep;

                    float dx = (float)Math.Cos(longitude) * dxz;
                    float dz = (float)Math.Sin(longitude) * dxz;

                    normal.X = dx;
                    normal.Y = dy;
                    normal.Z = dz;

                    Vector3 u = Vector3.Normalize(Vector3.Cross(normal, new Vector3(1, 1, 0)));
                    Vector3 v = Vector3.Normalize(Vector3.Cross(normal, u));

                    AddVertex(normal * radius - transl, normal, Vector3.Up, Vector3.Right, new Vector2(0.5f, 0.5f) + new Vector2((normal * radius - transl).X, (normal * radius - transl).Y));
                }
            }
            
            // South pole.
            AddVertex(new Vector3(0, -radius - size/2, 0), Vector3.Down, Vector3.Up, Vector3.Right, new Vector2(0.5f, 0.5f) + new Vector2(0, -radius - size/2));
            
            int northPoleIndex = 0;
            int southPoleIndex = CurrentVertex - 1;
            
            // South pole cap.
            for (int i = 0; i < tesselation; i++)
            {
                AddIndex(southPoleIndex);
                // Indices 288 down to 265 walk the last ring backwards; the modulo sends i = 23
                // back to index 288 to close the fan.
                AddIndex(southPoleIndex - 1 - i);
                AddIndex(southPoleIndex - 1 - (i + 1) % tesselation);
            }

            // Middle
            for( int i = 0 ; i < tesselation / 2 - 1 ; ++i )
            {
                // Ring r, vertex j has index r * 24 + j + 1, where the + 1 skips the north pole.
                // Each pass joins ring i to ring i + 1 with two triangles, 11 passes join all 12
                // rings, and nextJ wraps j = 23 to 0.
                for (int j = 0; j < tesselation; j++)
                {
					int nextJ = (j+1)%tesselation;
                    AddIndex(i * tesselation + nextJ + 1);
                    AddIndex(i * tesselation + j + 1);
                    AddIndex((i + 1) * tesselation + j + 1);

                    AddIndex((i + 1) * tesselation + nextJ + 1);
                    AddIndex(i * tesselation + nextJ + 1);
                    AddIndex((i + 1) * tesselation + j + 1);
                }
            }

            // North pole cap
            for( int i = 0 ; i < tesselation ; ++i )
            {
                // Fans around index 0 over the first ring, indices 1 to 24, with the last triangle
                // wrapping back to index 1.
                AddIndex( northPoleIndex );
                AddIndex( northPoleIndex + i + 1 );
                AddIndex( northPoleIndex + (i + 1)%tesselation + 1);
            }
            
            InitializePrimitive(graphicsDevice);
        }
		
    }


    /// <summary>
    /// GeometricPrimitive class for drawing boxes.
    /// </summary>
    public class InvertedCube : GeometricPrimitive
    {
		public InvertedCube(GraphicsDevice graphicsDevice) : this(graphicsDevice, 1f, 1f) { }
		
		
		public InvertedCube( GraphicsDevice graphicsDevice, float size, float textureDiv )
        {
		   Vector3[] normals = new Vector3[]
            {
                new Vector3(0, 0, 1),
				new Vector3(0, 0, -1),
				new Vector3(1, 0, 0),
                new Vector3(-1, 0, 0),
				new Vector3(0, 1, 0),
				new Vector3(0, -1, 0),
			};
            
            
			
			foreach( Vector3 normal in normals )
			{
			     // Shifting the components of an axis vector gives a perpendicular axis, and the
			     // cross product completes the frame; for normal (0, 0, 1), side1 is (0, 1, 0) and
			     // side2 is (-1, 0, 0).
			     Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                Vector3 side2 = Vector3.Cross(normal, side1);
      
				// Indices come before the face's vertices, so CurrentVertex is still the index the
				// first corner will get. The triangles 2-1-0 and 3-2-0 reverse the 0-1-2 and 0-2-3
				// order that ProcessedCubeShape uses for the same corner layout.
				AddIndex(CurrentVertex + 2);
				
	            AddIndex(CurrentVertex + 1);
	            AddIndex(CurrentVertex);
	            AddIndex(CurrentVertex + 3);
	            AddIndex(CurrentVertex + 2);
	            AddIndex(CurrentVertex);

                // Corners sit half a size along the normal and along each side, so the cube is
                // centred on the origin; textureDiv is the largest texture coordinate, and 4 gives
                // coordinates from 0 to 4.
                AddVertex((normal - side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(0, 0));
                AddVertex((normal - side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(0, textureDiv));
                AddVertex((normal + side1 + side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(textureDiv, textureDiv));
                AddVertex((normal + side1 - side2) * size / 2, Vector3.Normalize(normal), side1, side2, new Vector2(textureDiv, 0)); 
						
			}
			
            InitializePrimitive(graphicsDevice);
        }
    }
}
