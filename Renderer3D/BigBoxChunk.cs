using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Renderer3D
{
    /// <summary>
    /// A grid coordinate packed as shorts. Equality in List.Remove uses the default struct
    /// comparison of all three fields.
    /// </summary>
    struct short3
    {
        public short X, Y, Z;

        public short3(short x, short y, short z) {
           X = x;
           Y = y;
           Z = z;
        }
    }

    /// <summary>
    /// Represents one area of interest (AOI) in the world. 
    /// </summary>
    public class ShapeHoldingBigBox
    {
        /// <summary>
        /// The dimentions of the box. What this is is your begining box size. | you can change it in the class.
        /// because this is a shape holding box. 16x16x16 is fine.
        /// </summary>
        protected int m_xDim, m_yDim, m_zDim;
        
        

		/// <summary>
		/// A cell counts as filled only when it has a colour. The alpha channel holds the block
		/// type.
		/// </summary>
		Color?[] m_boxTransforms;

        /// <summary>
        /// A type is kept here even after its cell is cleared. Read it only when m_boxTransforms
        /// has a value.
        /// </summary>
        byte[] m_boxTypes;
 
        Matrix m_worldTransform;

        /// <summary>
        /// Gets an intelligent array of all the blocks that are at "Index" positions
        /// This should allow for us to only draw the ones at the edge.
        /// because the Hold box only does blocks in the box trace not the extra 15
        /// 
        /// This stores the registered shaped from an activity stream maker.
        /// </summary>
        List<short3> m_registeredBlocks;

        /// <summary>
        /// Initializes a new instance of the ShapeHoldingBigBox class.
        /// </summary>
        public ShapeHoldingBigBox(int x, int y, int z)
        {
            m_registeredBlocks = new List<short3>();
            m_xDim = x; m_yDim = y; m_zDim = z;

			// Cells are laid out with X varying fastest, then Y, then Z. Index = x + y*XDim +
			// z*XDim*YDim. Example: (1,2,3) in a 16 by 16 by 16 box is 1 + 32 + 768 = 801.
			m_boxTransforms = new Color?[ x * y * z ];

            m_boxTypes = new byte[ x * y * z ];

            // no matrix transforms what so ever
            m_worldTransform = Matrix.Identity;
        }

        public bool Empty{
            get{ return m_registeredBlocks.Count == 0; }
        }

        

        // why we need xyz dim
        public int XDim {
            get {
                return m_xDim;
            }
        }

        public int YDim {
            get {
                return m_yDim;
            }
        }

        public int ZDim {
            get {
                return m_zDim;
            }
        }

        public void AddToDraw(ShapeInstanceHandler h, Matrix view, Matrix projection, Vector3 camPos)
        {
            h.AddRegisteredShape(Matrix.Identity);
            
        }

        // This is unnessisary given the small size of the Hold box and the block shape builder
        public bool IsSurrounded(short x, short y, short z) {
            // Border cells always count as exposed. Without this, the neighbour lookups below
            // would step outside the grid.
            if (x == 0 || x == m_xDim - 1 || y == 0 || y == m_yDim - 1 || z == 0 || z == m_zDim - 1) {
                return false;
            }
            else {
                if (m_boxTransforms[ x - 1 + y * m_xDim + z * m_yDim * m_xDim].HasValue &&
                    m_boxTransforms[ x + 1 + y * m_xDim + z * m_yDim * m_xDim].HasValue && 
                    m_boxTransforms[ x + (y - 1) * m_xDim + z * m_yDim * m_xDim].HasValue && 
                    m_boxTransforms[ x + (y + 1) * m_xDim + z * m_yDim * m_xDim].HasValue && 
                    m_boxTransforms[ x + (y) * m_xDim + (z - 1) * m_yDim * m_xDim].HasValue && 
                    m_boxTransforms[ x + (y) * m_xDim + (z + 1) * m_yDim * m_xDim].HasValue ){
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns false when out of range, or when the cell is already filled with the same RGB.
        /// In that second case the type is left unchanged even if it differs.
        /// </summary>
        public bool SetBlock(int x, int y, int z, byte type, Color color) {
            if (x < 0 || y < 0 || z < 0 || x >= m_xDim || y >= m_yDim || z >= m_zDim)
                return false;
            else {
                // saves 12 instructions. not too bad.
                int boxindex = x + y * m_xDim + z * m_yDim * m_xDim;

                // Only a cell that was empty before is added to m_registeredBlocks. This keeps the
                // list free of duplicates.
                if (m_boxTransforms[boxindex].HasValue) {
                    // stop setting a block to the same boxolors
                    if (color.R != m_boxTransforms[boxindex].Value.R || color.G != m_boxTransforms[boxindex].Value.G || color.B != m_boxTransforms[boxindex].Value.B) {
                        m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim] = type;

                        // make the vector a 4 tupl) vector. a being block type. This means that we can compare this vector. 
                        color.A = type;

                        m_boxTransforms[x + y * m_xDim + z * m_yDim * m_xDim] = color;
                        return true;
                    }
                    else {
                        return false;
                    }
                }
                else {
                    m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim] = type;

                    // make the vector a 4 tupl) vector. a being block type. This means that we can compare this vector.
                    color.A = type;

                    m_boxTransforms[x + y * m_xDim + z * m_yDim * m_xDim] = color;
                	m_registeredBlocks.Add(new short3((short)x, (short)y, (short)z));

                    return true;
                }
            }
        }

        public void FillArea(int startIndex, int len, byte type, Color c) {
            for (int i = startIndex; i < startIndex + len; i++) {
                // Breaks a linear index back into x, y and z. Z wraps with % ZDim, so indices past
                // the end start again at the front.
                int x = i % m_xDim;
                int y = (i / m_xDim) % m_yDim;
                int z = (i / m_xDim / m_yDim) % m_zDim;

                SetBlock(x, y, z, type, c);
            }
        }

        /// <summary>
        /// returns block type assosiated with the index provided. Use this to get this classes
        /// block type at an xyz coordinate on the 3d preview screen.
        /// </summary>
        public byte? GetBlockType(int x, int y, int z) {
            
            // There is no bounds check. The caller must pass coordinates inside the box.
            if(!m_boxTransforms[x + y * m_xDim + z * m_yDim * m_xDim].HasValue){
                return null;
            }
            
            return m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim];
        }

		public Color? GetBlockColor(int x, int y, int z) {
			int index = x + y * m_xDim + z * m_yDim * m_xDim;

			if( m_boxTransforms[index].HasValue )
				return m_boxTransforms[index].Value;
			else
				return null;

		}

		public void ReplaceColor( Color colorToReplace, Color replacement ) {
			Vector3 r = colorToReplace.ToVector3();
			Vector3 e = replacement.ToVector3();
		    for (int i = 0; i < m_registeredBlocks.Count; i++) {
		        int x = m_registeredBlocks[i].X;
		        int y = m_registeredBlocks[i].Y;
		        int z = m_registeredBlocks[i].Z;
		
		        int index = x + y * m_xDim + z * m_yDim * m_xDim;
		
		        Color c = m_boxTransforms[index].Value;
		        // The comparison includes alpha, which holds the block type. colorToReplace only
		        // matches blocks of the type stored in its A, and the block keeps that type.
		        if (c == colorToReplace) {
		            c = new Color(replacement.R, replacement.G, replacement.B, c.A);
		            m_boxTransforms[index] = c;
		        }
		    }
		}

        /// <summary>
        /// Clears an area on the block. allows the user to now set blocks to this area.
        /// This causes a big problem when it comes to the green box checking. because the outside of the 
        /// bounding box is AIR. like every other dimention.
        /// </summary>
        public void ClearArea(int minX, int maxX, int minY, int maxY, int minZ, int maxZ) {
            List<bool> NeedToMove = new List<bool>(m_registeredBlocks.Count);

            int RemoveCount = 0;
            
			int i;
            for (i = 0; i < m_registeredBlocks.Count; i++) {
                short x = m_registeredBlocks[i].X;
                short y = m_registeredBlocks[i].Y;
                short z = m_registeredBlocks[i].Z;

                if (x >= minX && x <= maxX && y >= minY && y <= maxY && z >= minZ && z <= maxZ) {
                    // Clearing the colour is what empties the cell. The type byte is left as it
                    // was.
                    m_boxTransforms[x + y * m_xDim + z * m_yDim * m_xDim] = null;
                    NeedToMove.Add(true);
                    RemoveCount++;
                }
                else {
                    NeedToMove.Add(false);
                }
            }

            // this clever little peice of maths asumes that:
            // There are no elements that are out of range
            // that will mean that NeedToMove[first...(instances of removal)] will all be false
            // thereafter. they will be elements that need to be moved.
            
            int first = 0, countback = m_registeredBlocks.Count-1;
            // This is a two-pointer sweep. Kept entries from the back are copied into removed
            // slots at the front, so all removed entries end up in the last RemoveCount positions.
            while (first < countback) {
                if (!NeedToMove[first]) {
                    first++;
                }
                else if (NeedToMove[countback]) {
                    countback--;
                }
                else {
                    NeedToMove[first] = false;
                    NeedToMove[countback] = true;
                    NeedToMove[first] = NeedToMove[countback];
                    m_registeredBlocks[first] = m_registeredBlocks[countback];
                    first++; countback--;
                }
            }

            // This relies on the sweep above having moved every kept entry in front of the last
            // RemoveCount slots.
            m_registeredBlocks.RemoveRange(m_registeredBlocks.Count - RemoveCount, RemoveCount);
        }

        

        public bool ClearBlock(int x, int y, int z) {
            byte type = m_boxTypes[x + y * m_xDim + z * m_yDim * m_xDim];
            Color? textureColor = m_boxTransforms[x + y * m_xDim + z * m_yDim * m_xDim];

            if (textureColor != null) {
                // Removes the first entry equal to this coordinate. Because SetBlock never adds
                // duplicates, that is the only one.
                m_registeredBlocks.Remove(new short3((short)x, (short)y, (short)z));
                m_boxTransforms[x + y * m_xDim + z * m_yDim * m_xDim] = null;
                return true;
            }
            
            return false;
        }

        public void SetworldMatrix(Matrix m) {
            m_worldTransform = m;
        }

        public Matrix World { 
            get { 
                return m_worldTransform;
            } 
        }

        public void SetWorldPosition(ref Vector3 v) {
            Matrix.CreateTranslation( ref v, out m_worldTransform );
        }

       /// <summary>
       /// Copies the contents of box2 into this BoxChunk, centering the contents of box 2
       /// in the middle of this one.
       /// </summary>
        public void CopyIntoCentered(ShapeHoldingBigBox box2) {
            // Integer halves centre the smaller box, rounding down. Example: 16 and 5 give an
            // offset of 8 - 2 = 6, so cells 6 to 10 are used.
            short xoffset = (short)(((m_xDim) / 2) - (box2.m_xDim) / 2);
            short yoffset = (short)(((m_yDim) / 2) - (box2.m_yDim) / 2);
            short zoffset = (short)(((m_zDim) / 2) - (box2.m_zDim) / 2);

			//for this box chuck. not the other mfer
            for (int x = 0; x < m_xDim; x++) {
                for (int y = 0; y < m_yDim; y++) {
                    for (int z = 0; z < m_zDim; z++) {
                        // Every cell of this box is written. Cells outside the copied region are
                        // cleared, so nothing from the old contents remains.
                        if (x >= xoffset && x < xoffset + (box2.m_xDim) &&
                            y >= yoffset && y < yoffset + (box2.m_yDim) &&
                            z >= zoffset && z < zoffset + (box2.m_zDim)) {
                            byte? type = box2.GetBlockType(x - xoffset, y - yoffset, z - zoffset);
                            if (type != null) {
                                SetBlock(x, y, z, type.Value, box2.GetBlockColor(x - xoffset, y - yoffset, z - zoffset).Value);
                            }
                            else {
                                ClearBlock(x, y, z);
                            }
                        }
                        else {
                            ClearBlock(x, y, z);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts a test box shape from this box.
        /// Effectively imports needed values.
        /// </summary>
        public ShapeHoldingBigBox ExtractShape(BoundingBox b ) {
            // BoundingBox Max is an inclusive cell, so 1 is added to get a count. Example: Min 2
            // and Max 4 give a size of 3.
            return ExtractShape(b.Min, b.Max - b.Min + new Vector3(1f, 1f, 1f));
        }


        /// <summary>
        /// Extracts a test box shape from this box.
        /// Effectively imports needed values.
        /// position is the starting point of extraction
        /// size is how large of a box we are targeting
        /// </summary>
        public ShapeHoldingBigBox ExtractShape(Vector3 pos, Vector3 size) {
            // Each size component is rounded to a whole cell count for the new box.
            ShapeHoldingBigBox box2 = new ShapeHoldingBigBox((int)Math.Round(size.X),(int)Math.Round(size.Y),(int)Math.Round(size.Z));

            //for this box chuck. not the other mfer
            for (int x = (int)pos.X; x < pos.X + size.X; x++) {
                for (int y = (int)pos.Y; y < pos.Y + size.Y; y++) {
                    for (int z = (int)pos.Z; z < pos.Z + size.Z; z++) {
                        byte? type = GetBlockType(x, y, z);
                        if (type != null) {
                            box2.SetBlock((int)(x - pos.X), (int)(y - pos.Y), (int)(z - pos.Z), type.Value, GetBlockColor(x, y, z).Value);
                        }
                        else {
                            box2.ClearBlock((int)(x - pos.X), (int)(y - pos.Y), (int)(z - pos.Z));
                        }
                        
                    }
                }
            }
            return box2;
        }

        // we need to make sure that it stays in the box. like helping it out with the spacing issues
        public ShapeHoldingBigBox RotateShape(bool isUpRot) {
            ShapeHoldingBigBox box2;

            if (isUpRot) {
                 // An up rotation swaps the X and Y dimensions. A cell (x,y,z) moves to (YDim-1-y,
                 // x, z), which is a quarter turn about Z.
                 box2 = new ShapeHoldingBigBox(m_yDim, m_xDim, m_zDim);
            }
            else {   
                 // The other rotation swaps X and Z and maps (x,y,z) to (ZDim-1-z, y, x).
                 box2 = new ShapeHoldingBigBox(m_zDim, m_yDim, m_xDim);
            }

            //for this box chuck. not the other mfer
            for (int x = 0; x < m_xDim; x++) {
                for (int y = 0; y < m_yDim; y++) {
                    for (int z = 0; z < m_zDim; z++) {
                        byte? type = GetBlockType(x, y, z);
                        if (type != null) {
                            if (isUpRot) {
                                box2.SetBlock(m_yDim - 1 - y, x, z, type.Value, GetBlockColor(x, y, z).Value);
                            }
                            else {
                                box2.SetBlock(m_zDim - 1 - z, y, x, type.Value, GetBlockColor(x, y, z).Value);
                            }
                        }
                        else if (isUpRot) {
                            box2.ClearBlock(m_yDim - 1 - y, x, z);
                        }else{
                            box2.ClearBlock(m_zDim - 1 - z, y, x);
                        }
                    }
                }
            }
            
            return box2;
        }

        // we need to make sure that it stays in the box. like helping it out with the spacing issues
        public ShapeHoldingBigBox FlipShape(bool isUpRot) {
            ShapeHoldingBigBox box2;

            // A flip keeps the dimensions. It mirrors Y when isUpRot is true and X otherwise.
            box2 = new ShapeHoldingBigBox(m_xDim, m_yDim, m_zDim);

            //for this box chuck. not the other mfer
            for (short x = 0; x < m_xDim; x++) {
                for (short y = 0; y < m_yDim; y++) {
                    for (short z = 0; z < m_zDim; z++) {
                        byte? type = GetBlockType(x, y, z);
                        if (type != null) {
                            if (isUpRot) {
                                box2.SetBlock(x, m_yDim - 1 - y, z, type.Value, GetBlockColor(x, y, z).Value);
                            }
                            else {
                                box2.SetBlock(m_xDim - 1 - x, y, z, type.Value, GetBlockColor(x, y, z).Value);
                            }
                        }
                        else if (isUpRot) {
                            box2.ClearBlock(x, m_yDim - 1 - y, z);
                        } else {
                            box2.ClearBlock(m_xDim - 1 - x, y, z);
                        }
                    }
                }
            }

            return box2;
        }

        public void Clear()
        {
            // Clears every cell. This goes through ClearArea, so m_registeredBlocks ends up empty.
            ClearArea(0,(short)(m_xDim-1),0,(short)(m_yDim-1),0,(short)(m_zDim-1));
        }

        public BoundingBox GetFilledRect() {
            // The start values are inverted so the first block sets both ends. With no blocks, the
            // result has Min equal to the dimensions and Max of 0.
            float minx = m_xDim, maxx = 0;
            float miny = m_yDim, maxy = 0;
            float minz = m_zDim, maxz = 0;

            for (int i = 0; i < m_registeredBlocks.Count; i++) {
                var s = m_registeredBlocks[i];
                if (s.X < minx) {
                    minx = s.X;
                }
                if (s.X > maxx) {
                    maxx = s.X;
                }
                if (s.Y < miny) {
                    miny = s.Y;
                }
                if (s.Y > maxy) {
                    maxy = s.Y;
                }
                if (s.Z < minz) {
                    minz = s.Z;
                }
                if (s.Z > maxz) {
                    maxz = s.Z;
                }
            }

            // Max is the last filled cell inclusive, not one past it.
            return new BoundingBox(new Vector3(minx,miny,minz),new Vector3(maxx,maxy,maxz));
        }
    }
}
