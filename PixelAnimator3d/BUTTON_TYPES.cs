/*
 * Names input buttons; NIL comes first, so it is zero and the default value.
 */
namespace PixelAnimator3d
{
    public enum BUTTON_TYPES
    {
        NIL,
        A,
        B,
        X,
        Y,
        LT,
        RT,
        LB,
        RB,
        LS,
        RS,
        START,
        BACK,
        DPAD_LR,
        DPAD_UD,
    }
}
