/*
 * Builds sprites for controller button icons by cutting one cell out of a horizontal icon strip,
 * in a small or a large size. GetButton and GetButtonBig map a BUTTON_TYPES value to a cell index,
 * and GetIcon turns that index into a source rectangle.
 */
using Microsoft.Xna.Framework;
using Renderer;

namespace PixelAnimator3d
{
    public class ButtonManager
    {
        public static SpriteInstance GetButton(BUTTON_TYPES t)
        {
            return GetButton(t, false);
        }

        /// <summary>
        /// Cells sit in one row with a one-pixel border. Small cells are 30 pixels wide at a
        /// 31-pixel stride, large ones 46 wide at 47. Index 3 gives x = 94 in the small strip and x
        /// = 142 in the large one.
        /// </summary>
        private static SpriteInstance GetIcon(int i,bool isBig)
        {
            Rectangle rect = new Rectangle(i * 31 + 1, 1, 30, 30);
            string texname = "images/BP3_SSTRIP_32";
            if (isBig)
            {
                rect = new Rectangle(i * 47 + 1, 1, 46, 46);
                texname = "images/BP3_SSTRIP_48";
            }
            SpriteInstance instance = TextureContainer.GetSprite(texname,
                rect,
                new Vector2(), 1000.0f);
            instance.FlatColor = true;
            return instance;
        }
        private static SpriteInstance GetButton(BUTTON_TYPES t,bool isBig)
        {
            // Strip order is not enum order: RS uses cell 4 and LS uses cell 5, and no case uses
            // cell 6. Any unlisted value returns null, so no sprite is built for it.
            switch (t)
            {
                case BUTTON_TYPES.A:
                    return GetIcon(0,isBig);
                case BUTTON_TYPES.B:
                    return GetIcon(1,isBig);
                case BUTTON_TYPES.X:
                    return GetIcon(2,isBig);
                case BUTTON_TYPES.Y:
                    return GetIcon(3,isBig);
                case BUTTON_TYPES.LS:
                    return GetIcon(5,isBig);
                case BUTTON_TYPES.RS:
                    return GetIcon(4,isBig);
                case BUTTON_TYPES.DPAD_LR:
                    return GetIcon(13,isBig);
                case BUTTON_TYPES.DPAD_UD:
                    return GetIcon(14,isBig);
                case BUTTON_TYPES.RB:
                    return GetIcon(7,isBig);
                case BUTTON_TYPES.LB:
                    return GetIcon(8,isBig);
                case BUTTON_TYPES.RT:
                    return GetIcon(9,isBig);
                case BUTTON_TYPES.LT:
                    return GetIcon(10,isBig);
                case BUTTON_TYPES.BACK:
                    return GetIcon(11,isBig);
                case BUTTON_TYPES.START:
                    return GetIcon(12,isBig);
                default:
                    return null;
            }
        }

        public static SpriteInstance GetButtonBig(BUTTON_TYPES t)
        {
            return GetButton(t, true);
        }
    }
}
