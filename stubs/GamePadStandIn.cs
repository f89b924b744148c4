// Stands in for the Xbox 360 controller (XNA's GamePad device), which this machine does not
// have. Pad One is this machine's keyboard; pads Two to Four are disconnected. A test can set any
// pad's state with SetState; the state stays in force for every read until ClearState.
//
// Keyboard mapping of pad One:
//   W A S D      left stick          I J K L   right stick
//   arrow keys   D-pad               Enter, Space  A
//   Escape       B                   X, Y      X, Y
//   Q, E         left/right shoulder U, O      left/right trigger (full depth)
//   Tab          Back                P         Start
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public static class GamePadStandIn
{
    private static GamePadState?[] m_override = new GamePadState?[4];

    public static GamePadState GetState(PlayerIndex index)
    {
        if (m_override[(int)index].HasValue)
        {
            return m_override[(int)index].Value;
        }

        if (index != PlayerIndex.One)
        {
            return new GamePadState();
        }

        return FromKeyboard(Keyboard.GetState());
    }

    /// <summary>
    /// Test hook: the pad reports this state from the next read on, until ClearState.
    /// </summary>
    public static void SetState(PlayerIndex index, GamePadState state)
    {
        m_override[(int)index] = state;
    }

    public static void ClearState(PlayerIndex index)
    {
        m_override[(int)index] = null;
    }

    /// <summary>
    /// The keyboard has no motor.
    /// </summary>
    public static void SetVibration(PlayerIndex index, float leftMotor, float rightMotor)
    {
    }

    private static GamePadState FromKeyboard(KeyboardState k)
    {
        Vector2 left = Axis(k, Keys.A, Keys.D, Keys.S, Keys.W);
        Vector2 right = Axis(k, Keys.J, Keys.L, Keys.K, Keys.I);

        Buttons b = 0;
        if (k.IsKeyDown(Keys.Enter) || k.IsKeyDown(Keys.Space))
        {
            b |= Buttons.A;
        }
        if (k.IsKeyDown(Keys.Escape))
        {
            b |= Buttons.B;
        }
        if (k.IsKeyDown(Keys.X))
        {
            b |= Buttons.X;
        }
        if (k.IsKeyDown(Keys.Y))
        {
            b |= Buttons.Y;
        }
        if (k.IsKeyDown(Keys.Q))
        {
            b |= Buttons.LeftShoulder;
        }
        if (k.IsKeyDown(Keys.E))
        {
            b |= Buttons.RightShoulder;
        }
        if (k.IsKeyDown(Keys.Tab))
        {
            b |= Buttons.Back;
        }
        if (k.IsKeyDown(Keys.P))
        {
            b |= Buttons.Start;
        }

        GamePadDPad dpad = new GamePadDPad(
            k.IsKeyDown(Keys.Up) ? ButtonState.Pressed : ButtonState.Released,
            k.IsKeyDown(Keys.Down) ? ButtonState.Pressed : ButtonState.Released,
            k.IsKeyDown(Keys.Left) ? ButtonState.Pressed : ButtonState.Released,
            k.IsKeyDown(Keys.Right) ? ButtonState.Pressed : ButtonState.Released);

        return new GamePadState(new GamePadThumbSticks(left, right),
            new GamePadTriggers(k.IsKeyDown(Keys.U) ? 1f : 0f, k.IsKeyDown(Keys.O) ? 1f : 0f),
            new GamePadButtons(b), dpad);
    }

    /// <summary>
    /// Stick from four keys, y up as on the pad.
    /// </summary>
    private static Vector2 Axis(KeyboardState k, Keys left, Keys right, Keys down, Keys up)
    {
        Vector2 v = Vector2.Zero;
        if (k.IsKeyDown(left))
        {
            v.X -= 1;
        }
        if (k.IsKeyDown(right))
        {
            v.X += 1;
        }
        if (k.IsKeyDown(down))
        {
            v.Y -= 1;
        }
        if (k.IsKeyDown(up))
        {
            v.Y += 1;
        }
        if (v != Vector2.Zero)
        {
            v.Normalize();
        }
        return v;
    }
}
