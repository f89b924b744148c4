using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Primitives3D;
using Renderer3D;

namespace Examples
{
    /// <summary>
    /// Using the voxel parts from other code: build a shape, mesh it, draw it. Runs once the game
    /// has loaded its content (Game1.LoadContent calls GeometricPrimitive.InitEffect).
    /// </summary>
    public static class ShapeExample
    {
        public static ProcessedCubeShape Build(GraphicsDevice device)
        {
            // Three blocks in a row with one on top of the middle; a block's alpha is its type.
            ShapeHoldingBigBox shape = new ShapeHoldingBigBox(3, 2, 1);
            shape.FillArea(0, 3, 5, Color.Orange);
            shape.SetBlock(1, 1, 0, 5, Color.Orange);

            // One quad per block face left open, block (x, y, z) centred on (x, y, z).
            return new ProcessedCubeShape(device, shape, Vector3.One);
        }

        public static void Draw(ProcessedCubeShape mesh, Matrix world, Matrix view, Matrix projection, Vector3 cameraPosition)
        {
            mesh.Draw(world, view, projection, 0, cameraPosition, false);
        }
    }
}
