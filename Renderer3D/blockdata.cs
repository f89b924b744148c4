/*
 * Holds a single byte, the block's type, in a small struct.
 */
using Microsoft.Xna.Framework;

namespace Renderer3D
{
    public struct blockdata
    {
        public byte type;
        public blockdata(byte t)
        {
            type = t;
        }
    }
}
