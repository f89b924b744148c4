using Microsoft.Xna.Framework;
using Renderer;

namespace PixelAnimator3d
{
    /// <summary>
    /// Reads controller button icons from a texture strip. Icon i sits at x = i*31+1 in the 30 px
    /// strip, or at x = i*47+1 in the 46 px strip, with a 1 px gap between icons.
    /// </summary>
    public class ButtonManager
    {
        public static SpriteInstance GetButton(BUTTON_TYPES t)
        {
            return GetButton(t, false);
        }

        private static SpriteInstance GetIt(int i,bool isBig)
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
            switch (t)
            {
                case BUTTON_TYPES.A:
                    return GetIt(0,isBig);
                case BUTTON_TYPES.B:
                    return GetIt(1,isBig);
                case BUTTON_TYPES.X:
                    return GetIt(2,isBig);
                case BUTTON_TYPES.Y:
                    return GetIt(3,isBig);
                // These strip slots are not in enum order. For example, LS uses slot 5 and RS uses
                // slot 4, and slot 6 is never used.
                case BUTTON_TYPES.LS:
                    return GetIt(5,isBig);
                case BUTTON_TYPES.RS:
                    return GetIt(4,isBig);
                case BUTTON_TYPES.DPAD_LR:
                    return GetIt(13,isBig);
                case BUTTON_TYPES.DPAD_UD:
                    return GetIt(14,isBig);
                case BUTTON_TYPES.RB:
                    return GetIt(7,isBig);
                case BUTTON_TYPES.LB:
                    return GetIt(8,isBig);
                case BUTTON_TYPES.RT:
                    return GetIt(9,isBig);
                case BUTTON_TYPES.LT:
                    return GetIt(10,isBig);
                case BUTTON_TYPES.BACK:
                    return GetIt(11,isBig);
                case BUTTON_TYPES.START:
                    return GetIt(12,isBig);
                // Button types not listed here return null, so callers must handle null.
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
