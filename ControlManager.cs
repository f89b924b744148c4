using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// The four pads, read once a frame. Controller index n is PlayerIndex n. "Pressed" means down
/// this frame and up the frame before; "Holding" means down this frame.
/// </summary>
public static class ControlManager
{
    private const int NUM_PADS = 4;
    /// <summary>
    /// How far the left stick must lean to count as an up or down press.
    /// </summary>
    private const float STICK_PRESS = 0.5f;
    /// <summary>
    /// How deep a trigger must be pulled to count as Buttons.LeftTrigger/RightTrigger held.
    /// </summary>
    private const float TRIGGER_PRESS = 0.3f;

    private static readonly Buttons[] m_anyButton =
    {
        Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Start, Buttons.Back,
        Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftTrigger, Buttons.RightTrigger,
        Buttons.LeftStick, Buttons.RightStick,
        Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
    };

    private static GamePadState[] m_current;
    private static GamePadState[] m_last;

    /// <summary>
    /// The pad that drives the menus and the local player; -1 until a pad claims the menu.
    /// </summary>
    public static int ActiveMenuIndex = -1;

    public static void Initialize()
    {
        m_current = new GamePadState[NUM_PADS];
        m_last = new GamePadState[NUM_PADS];
        ActiveMenuIndex = -1;
    }

    public static void UpdateInput(GameTime gameTime)
    {
        for (int x = 0; x < NUM_PADS; ++x)
        {
            m_last[x] = m_current[x];
            m_current[x] = GamePadStandIn.GetState(GetPlayerIndex(x));
        }
    }

    /// <summary>
    /// The lowest index of a pad with a button pressed this frame, else -1.
    /// </summary>
    public static int DetectInput()
    {
        for (int x = 0; x < NUM_PADS; ++x)
        {
            foreach (Buttons b in m_anyButton)
            {
                if (PressedButton(x, b))
                    return x;
            }
        }
        return -1;
    }

    public static PlayerIndex GetPlayerIndex(int index)
    {
        return (PlayerIndex)index;
    }

    public static int GetControllerIndex(PlayerIndex index)
    {
        return (int)index;
    }

    public static bool PressedButton(int index, Buttons button)
    {
        return IsButtonDown(m_current[index], button) && !IsButtonDown(m_last[index], button);
    }

    public static bool HoldingButton(int index, Buttons button)
    {
        return IsButtonDown(m_current[index], button);
    }

    public static bool PressedUp(int index)
    {
        return IsUp(m_current[index]) && !IsUp(m_last[index]);
    }

    public static bool PressedDown(int index)
    {
        return IsDown(m_current[index]) && !IsDown(m_last[index]);
    }

    public static bool PressedActivate(int index)
    {
        return PressedButton(index, Buttons.A);
    }

    public static bool PressedStart(int index)
    {
        return PressedButton(index, Buttons.Start);
    }

    public static bool PressedBackButton(int index)
    {
        return PressedButton(index, Buttons.Back);
    }

    public static Vector2 LeftStick(int index)
    {
        return m_current[index].ThumbSticks.Left;
    }

    public static Vector2 RightStick(int index)
    {
        return m_current[index].ThumbSticks.Right;
    }

    /// <summary>
    /// How far the left stick leans left, 0 to 1.
    /// </summary>
    public static float HoldingLeft(int index)
    {
        return MathHelper.Max(0, -m_current[index].ThumbSticks.Left.X);
    }

    public static float HoldingRight(int index)
    {
        return MathHelper.Max(0, m_current[index].ThumbSticks.Left.X);
    }

    public static void SetVibration(int index, float strength)
    {
        GamePadStandIn.SetVibration(GetPlayerIndex(index), strength, strength);
    }

    /// <summary>
    /// A trigger also counts as down when pulled past TRIGGER_PRESS: a GamePadState built from a
    /// trigger depth does not set the trigger button itself.
    /// </summary>
    private static bool IsButtonDown(GamePadState s, Buttons button)
    {
        if (button == Buttons.LeftTrigger && s.Triggers.Left > TRIGGER_PRESS)
            return true;
        if (button == Buttons.RightTrigger && s.Triggers.Right > TRIGGER_PRESS)
            return true;
        return s.IsButtonDown(button);
    }

    private static bool IsUp(GamePadState s)
    {
        return s.DPad.Up == ButtonState.Pressed || s.ThumbSticks.Left.Y > STICK_PRESS;
    }

    private static bool IsDown(GamePadState s)
    {
        return s.DPad.Down == ButtonState.Pressed || s.ThumbSticks.Left.Y < -STICK_PRESS;
    }
}
