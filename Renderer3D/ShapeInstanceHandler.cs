/*
 * Collects the world transforms of every instance of one shape and draws them in a single call.
 * Callers fill the list with AddRegisteredShape, draw, then reset it with ClearList.
 */
using Microsoft.Xna.Framework;
using Primitives3D;

namespace Renderer3D
{
    public class ShapeInstanceHandler
    {
        private const int MAX_TRANS = 8000;
        private GeometricPrimitive m_drawShape;
        private byte m_typeId;
        private Matrix[] m_savedTransforms;
        private int m_iTransformsIndexed;
        private Color m_color;
        public ShapeInstanceHandler(byte typeId, GeometricPrimitive drawShape)
        {
            m_typeId = typeId;
            m_drawShape = drawShape;
            m_color = new Color(RandomGen.GetRandInt(0, 256), RandomGen.GetRandInt(0, 256), RandomGen.GetRandInt(0, 256));
            m_savedTransforms = new Matrix[MAX_TRANS];
            
            m_iTransformsIndexed = 0;
        }
        public void Draw(Matrix view, Matrix projection, Vector3 camPos)
        {
            m_drawShape.Draw(m_savedTransforms, m_iTransformsIndexed, view, projection, camPos);
        }
        // returns id for this type
        public int TypeID
        {
            get{ return m_typeId; }
        }
        public void ClearList()
        {
            // Only the count is reset; old matrices stay in the array but are overwritten by later
            // calls and lie past the count passed to Draw.
            m_iTransformsIndexed = 0;
        }
        /// <summary>
        /// function to add a transform instance of the shape used for this handler
        /// </summary>
        /// <param name="transform"></param>
        public void AddRegisteredShape(Matrix transform)
        {
            // Once 8000 transforms are stored, further ones are dropped without any signal.
            if (m_iTransformsIndexed < MAX_TRANS)
            {
                m_savedTransforms[m_iTransformsIndexed] = transform;
                m_iTransformsIndexed++;
            }
        }
        public int NumRegistered
        {
            get{ return m_iTransformsIndexed; }
        }
    }
}
