/*
 * Turns block grids into a mesh that holds only the exposed faces of occupied cells, with each
 * face a quad of four vertices and six indices. Init reads a BoxChunk and can be called again to
 * rebuild. When no face results, it returns false and skips InitializePrimitive. The second
 * constructor reads a ShapeHoldingBigBox within its occupied bounds and scales every block. For
 * each face, GetTexCoords first fills a static buffer that the vertices then read, and the indices
 * are added relative to CurrentVertex before the vertices are added.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Renderer3D;
using System.Collections.Generic;

namespace Primitives3D
{
    public class ProcessedCubeShape : GeometricPrimitive
    {
    	/// <summary>
    	/// Static, so every instance shares it, and each face reads whatever tile GetTexCoords
    	/// wrote last.
    	/// </summary>
    	private static Vector2[] texCoordBuffer = new Vector2[4];
		/// <summary>
		/// Order is -X, +X, -Y, +Y, -Z, +Z, and the neighbour checks in Init add indices 0 to 5 in
		/// that same order.
		/// </summary>
		private static Vector3[] staticNormals = {
			new Vector3( -1, 0, 0 ),
			new Vector3( 1, 0, 0 ),
			new Vector3( 0, -1, 0 ),
			new Vector3( 0, 1, 0 ),
			new Vector3( 0, 0, -1 ),
			new Vector3( 0, 0, 1 ),
		};
		
	    private static Vector3[] staticSide1 = { 
	    	new Vector3( 0, 0, -1 ),
	    	new Vector3( 0, 0, 1 ),
	    	new Vector3( -1, 0, 0 ),
	    	new Vector3( 1, 0, 0 ),
	    	new Vector3( 0, -1, 0 ),
	    	new Vector3( 0, 1, 0 ),    	
	    };
    	/// <summary>
    	/// Filled on the first Init call with normal × side1; for -X, (-1, 0, 0) × (0, 0, -1) gives
    	/// (0, -1, 0), and +X also gets (0, -1, 0).
    	/// </summary>
    	private static Vector3[] staticSide2;
        
        private List<int> normalsInd;
        
        public int DrawCount;
        
        public void GetTexCoords(byte tile){
            // The atlas is an 8 by 8 grid of tiles 0.125 wide, and the type is 1-based. Example:
            // tile = 10 gives column 1 and row 1, so U runs from 0.125 to 0.25. Each edge is pulled in
            // by 1/1024 so that neighbouring tiles are not sampled.
            texCoordBuffer[0] = new Vector2(((tile - 1) % 8) * 0.125f + (1f / 1024f), ((tile - 1) / 8) * 0.125f + (1f / 1024f));
            texCoordBuffer[1] = new Vector2(((tile - 1) % 8) * 0.125f + (1f / 1024f), (((tile - 1) / 8) + 1) * 0.125f - (1f / 1024f));
            texCoordBuffer[2] = new Vector2((((tile - 1) % 8) + 1) * 0.125f - (1f / 1024f), (((tile - 1) / 8) + 1) * 0.125f - (1f / 1024f));
            texCoordBuffer[3] = new Vector2((((tile - 1) % 8) + 1) * 0.125f - (1f / 1024f), ((tile - 1) / 8) * 0.125f + (1f / 1024f));
        }

        public ProcessedCubeShape(GraphicsDevice graphicsDevice, BoxChunk chunk)
        {
            normalsInd = new List<int>();
            Init(graphicsDevice, chunk);
        }

        //returns true if a primitive and vertex were able to be generated
        public bool Init(GraphicsDevice graphicsDevice, BoxChunk chunk)
        {        
			if( staticSide2 == null ) {
				staticSide2 = new Vector3[ 6 ];
				for( int i = 0; i < 6; i++ ) {
				    staticSide2[ i ] = Vector3.Cross( staticNormals[i], staticSide1[i] );
				}
			}

            ClearIndexes();
            ClearVertexes();

			Color chunkOffs = Color.White;
            
            for (short i = 0; i < BoxChunk.CHUNK_SIZE; i++)
            {
                for (short j = 0; j < BoxChunk.CHUNK_HEIGHT; j++)
                {
                    for (short k = 0; k < BoxChunk.CHUNK_SIZE; k++)
                    {
                        // A face is added only when IsFilled is false for the neighbouring cell in
                        // that direction, so faces between two filled cells are not built.
                        if (chunk.IsFilled(i, j, k))
                        {
							// gen normals here
							normalsInd.Clear();

							// xyz neg directions
							if( !chunk.IsFilled((short)( i - 1 ), j, k ) ) {
								normalsInd.Add(0);
							}
							if( !chunk.IsFilled( (short)( i + 1 ), j, k ) ) {
								normalsInd.Add(1);
							}
							if( !chunk.IsFilled( i, (short)( j - 1 ), k ) ) {
								normalsInd.Add(2);
							}
							if( !chunk.IsFilled( i, (short)( j + 1 ), k ) ) {
								normalsInd.Add(3);	
							}

							if( !chunk.IsFilled( i, j, (short)( k - 1 ) ) ) { 								
								normalsInd.Add(4);
							}
							if( !chunk.IsFilled( i, j, (short)( k + 1 ) ) ) {
								normalsInd.Add(5);
							}
                           
                            Vector3 blockPos = new Vector3(i, j,  k);

                            GetTexCoords(chunk.BlockType(i,j,k));
                            
							// now use those normal indecies to proc the normals of the vertex
							for( int ii = 0; ii < normalsInd.Count; ii++ ) {
								Vector3 n = staticNormals[ normalsInd[ ii ] ];
	                            Vector3 side1 = staticSide1[ normalsInd[ ii ] ];
	                            Vector3 side2 = staticSide2[ normalsInd[ ii ] ];

								// Called before the face's vertices are added, so CurrentVertex is
								// the index the first corner will get.
								AddSquareIndexes( CurrentVertex );

                                // Blocks are unit cubes centred on their integer position, so a
                                // face centre lies half a unit out along the normal.
                                Vector3 faceCenter = blockPos + n / 2;

								//works with positive and negative cube CDM
		                        if(side1.Y != 0)
		                        {
		                          // Only the Z faces have side1 along Y: (0, -1, 0) for -Z and (0,
		                          // 1, 0) for +Z. Negating both sides on +Z makes side1 point down
		                          // on both faces, and it turns the quad half a circle without
		                          // changing its winding.
		                          if (side1.Y > 0)
		                          {
		                            side1 = -side1;
		                            side2 = -side2;
		                          }
	                           
		                           // This corner order starts one step later than the one in the
		                           // other branch, so corners 0 and 3, which get the tile's V-min
		                           // coordinates, come out at y + 0.5; for -Z, corner 0 is the
		                           // face centre plus (-0.5, 0.5, 0).
		                           AddSquareVertices(faceCenter + (-side1 + side2) / 2, faceCenter + (side1 + side2) / 2, faceCenter + (side1 - side2) / 2, faceCenter + (-side1 - side2) / 2, n,
		                           texCoordBuffer[0],texCoordBuffer[1],texCoordBuffer[2],texCoordBuffer[3],chunkOffs);
		                        }
		                        else
		                        {
		                          // For the X faces side2 is (0, -1, 0), so -side2 places corners
		                          // 0 and 3 at y + 0.5, as on the Z faces.
		                          AddSquareVertices(faceCenter + (-side1 - side2) / 2, faceCenter + (-side1 + side2) / 2, faceCenter + (side1 + side2) / 2, faceCenter + (side1 - side2) / 2, n,
		                          texCoordBuffer[0],texCoordBuffer[1],texCoordBuffer[2],texCoordBuffer[3],chunkOffs);
		                        }                     
								
							} 
						}
					}
				}
			}
			
			// No face was produced, for example because no cell is filled, so the primitive is not
			// initialized and false tells the caller there is nothing to draw.
			if (CurrentVertex == 0) {
			    return false;
			}

			InitializePrimitive(graphicsDevice);
            return true;
        }
        
        
        
        /// <summary>
        /// Initializes a new instance of the ProcessedCubeShape class.
        /// 
        /// bigbox. The box we are GUNA wrap  "this" (right there, with green lining)
        /// </summary>
        public ProcessedCubeShape(GraphicsDevice graphicsDevice, ShapeHoldingBigBox box, Vector3 scale ) {
            // easy top bottom outside right left back front quad render method 3
            // the list holds the normals of the visible faces
            List<Vector3> faceNormals = new List<Vector3>();
			ClearIndexes();
			ClearVertexes();

            // These bounds are the smallest and largest coordinates among the registered blocks.
            // For an empty box the minimum starts at the dimensions and the maximum at 0, so the
            // loops below do not run.
            BoundingBox filledRect = box.GetFilledRect();
            
            // Max is inclusive, hence the + 1, and the bound never passes the box dimension;
            // blocks at x 2 to 5 give x = 2, 3, 4, 5.
            for (int x = (int)Math.Floor(filledRect.Min.X); x < Math.Min(box.XDim, filledRect.Max.X + 1); x++) {
                for (int y = (int)Math.Floor(filledRect.Min.Y); y < Math.Min(box.YDim, filledRect.Max.Y + 1); y++) {
                    for (int z = (int)Math.Floor(filledRect.Min.Z); z < Math.Min(box.ZDim, filledRect.Max.Z + 1); z++) {
                        
                        byte? blockType = box.GetBlockType(x, y, z);
                        if (blockType != null) {
                            faceNormals.Clear();
        					Color chunkOffs = Color.White;
                            // At the box border the face is kept without a lookup, and the
                            // short-circuit || keeps x - 1 from being read when x is 0; the other
                            // five checks work the same way.
                            if (x == 0 || box.GetBlockType(x - 1, y, z) == null) {
                                faceNormals.Add(new Vector3(-1, 0, 0));
                            }
                            if (x == box.XDim - 1 || box.GetBlockType(x + 1, y, z) == null) {
                                faceNormals.Add(new Vector3(1, 0, 0));
                            }
                            if (y == 0 || box.GetBlockType(x, y - 1, z) == null) {
                                faceNormals.Add(new Vector3(0, -1, 0));
                            }
                            if (y == box.YDim - 1 || box.GetBlockType(x, y + 1, z) == null) {
                                faceNormals.Add(new Vector3(0, 1, 0));
                            }
                            if (z == 0 || box.GetBlockType(x, y, z - 1) == null) {
                                faceNormals.Add(new Vector3(0, 0, -1));
                            }
                            if (z == box.ZDim - 1 || box.GetBlockType(x, y, z + 1) == null) {
                                faceNormals.Add(new Vector3(0, 0, 1));
                            }
                            // Positions are scaled per axis, and so are the corner offsets below,
                            // so each block becomes a box of size scale.
                            Vector3 blockPos = scale * new Vector3(x, y, z);
							// Every block here uses tile 63 whatever its type: column 62 % 8 = 6
							// and row 62 / 8 = 7, so U runs from about 0.75 to 0.875 and V from
							// about 0.875 to 1.
							GetTexCoords( 63 );
							
                            // Each face adds two triangles sharing the diagonal from corner 0 to
                            // corner 2, with indices relative to CurrentVertex added before the
                            // four corners they point at.
                            foreach (Vector3 normal in faceNormals)
                            {
                                Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
                                Vector3 side2 = Vector3.Cross(normal, side1);
                                
                                // Normal render method

                                AddIndex(CurrentVertex);
                                AddIndex(CurrentVertex+1);
                                AddIndex(CurrentVertex+2);
                                AddIndex(CurrentVertex);
                                AddIndex(CurrentVertex+2);
                                AddIndex(CurrentVertex+3);
                                
                                    // dont remove the redundancy here. it provides one less multiplication procress.
                                AddVertex( blockPos + scale * ((normal - side1 - side2) * 1 / 2), Vector3.Normalize(normal), side1, side2, texCoordBuffer[0], chunkOffs);
								AddVertex( blockPos + scale * ((normal - side1 + side2) * 1 / 2), Vector3.Normalize(normal), side1, side2, texCoordBuffer[1], chunkOffs);
								AddVertex( blockPos + scale * ((normal + side1 + side2) * 1 / 2), Vector3.Normalize(normal), side1, side2, texCoordBuffer[2], chunkOffs);
								AddVertex( blockPos + scale * ((normal + side1 - side2) * 1 / 2), Vector3.Normalize(normal), side1, side2, texCoordBuffer[3], chunkOffs);                               
                            }
                        }
                    }
                }
            }
            InitializePrimitive(graphicsDevice);
        }
        
        
    }
}
