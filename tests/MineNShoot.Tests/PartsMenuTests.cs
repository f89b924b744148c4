/*
 * Drives the game's menu widgets through the shared game driver and checks what they report. Each
 * test builds its widgets inside the driver's Get or Do callback and hangs them on a WidgetHost,
 * whose Input, Tick and Paint delegates the screen calls each frame. It then presses or holds pad
 * buttons and checks the callback counters and which item has focus. The nested-menu tests share
 * the fields NestedMenu sets, so each calls it first. The slider test reroutes the host's input to
 * the slider, and the last test swaps in hint activators, a server list and the button icon
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Menu.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using PixelAnimator3d;
using Renderer;
using Screens;
using Xunit;

/// <summary>
/// A caller's screen for the widgets: each frame hands them its input, update and drawing.
/// </summary>
class WidgetHost : Screen
{
    /// <summary>
    /// No-op defaults, so a host does nothing in a phase until a test assigns that delegate.
    /// </summary>
    public Action<TimeTracker> Input = t => { }, Tick = t => { }, Paint = t => { };
    /// <summary>
    /// One entry per HandleInput call, in frame order; the slider test sums slices of it to know
    /// how long a direction was held.
    /// </summary>
    public List<float> Seconds = new List<float>();

    public WidgetHost() : base(false, false, false)
    {
    }

    public override void HandleInput(TimeTracker t)
    {
        // Recorded before the widgets run, so each frame they handle has its length listed.
        Seconds.Add(t.FractionOfSecond);
        Input(t);
    }

    public override void Update(TimeTracker t)
    {
        Tick(t);
    }

    public override void Draw(TimeTracker t)
    {
        Paint(t);
    }
}

public class MenuWidgetTests
{
    GameDriver m_game = GameDriver.Shared;
    /// <summary>
    /// m_chosen and m_slid start at -1 so an untouched callback shows; Fire adds 1 to m_fired and
    /// the spin container's A adds 10, so 11 or 12 tells which fired.
    /// </summary>
    int m_fired, m_chosen = -1;
    float m_slid = -1;
    ButtonItem m_fire, m_a, m_b;
    MultiSelection m_pick;
    SliderItem m_slider;
    SelItemContainer m_top, m_spin;

    /// <summary>
    /// The nested menu: Fire, a three-way choice, a spin container of two buttons, a slider.
    /// </summary>
    WidgetHost NestedMenu()
    {
        m_game.ToTitle();
        return m_game.Get(() =>
        {
            ControlManager.ActiveMenuIndex = 0;
            m_fire = new ButtonItem("Fire", () => m_fired++);
            m_pick = new MultiSelection(new List<string> { "a", "b", "c" }, i => m_chosen = i);
            // The spin container's type is looked up by name and built through its non-public
            // constructor (the true argument), then used through its SelItemContainer base.
            m_spin = (SelItemContainer)Activator.CreateInstance(typeof(SelItemContainer).Assembly.GetType("Menu.SpinItemContainer"), true);
            m_a = new ButtonItem("A", () => m_fired += 10);
            m_b = new ButtonItem("B", () => { });
            m_spin.AddItem(m_a);
            m_spin.AddItem(m_b);
            // The slider test treats these as bounds 0 and 10, 50 units per second of holding, and
            // a start of 5.
            m_slider = new SliderItem("Speed", v => m_slid = v, 0, 10, 50, 5);
            m_top = new SelItemContainer();
            // Order sets the indices: Fire 0, the choice 1, the spin container 2, the slider 3,
            // which RemoveItem(3) below relies on.
            foreach (SelMenuItem item in new SelMenuItem[] { m_fire, m_pick, m_spin, m_slider })
            {
                m_top.AddItem(item);
            }
            WidgetHost host = new WidgetHost();
            host.Input = t => m_top.HandleInput(t);
            host.Paint = t => m_top.Draw(t, new Vector2(-300, -200));
            return host;
        });
    }

    SelMenuItem Focused
    {
        // Single throws unless exactly one leaf item is inside, so every read also checks that
        // focus sits on one item. The containers are left out because they are inside together
        // with their focused child.
        get { return new SelMenuItem[] { m_fire, m_pick, m_a, m_b, m_slider }.Single(i => i.IsInside); }
    }

    [Fact]
    public void NestedMenuEntersFiresChoosesAndLeaves()
    {
        NestedMenu();
        // The first A enters the top menu and the second fires Fire.
        m_game.Press(Buttons.A);
        Assert.True(m_top.IsInside);
        m_game.Press(Buttons.A);
        Assert.Equal(1, m_fired);
        // From Fire, three downs step through the choice's rows a, b and c, so A picks index 2.
        m_game.Press(Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadDown, Buttons.A);
        Assert.Equal(2, m_chosen);
        m_game.Press(Buttons.DPadDown, Buttons.A);
        Assert.Same(m_a, Focused);
        Assert.Equal(11, m_fired);

        // B leaves the whole menu from inside the spin container; A comes back in at the top.
        m_game.Press(Buttons.B);
        Assert.False(m_top.IsInside || m_spin.IsInside || m_a.IsInside);
        // Re-entering puts focus back on Fire, the first item, and the second A fires it: 11 + 1 =
        // 12.
        m_game.Press(Buttons.A, Buttons.A);
        Assert.Same(m_fire, Focused);
        Assert.Equal(12, m_fired);

        // The focused last item removed: the item now last takes the focus.
        m_game.Press(Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadDown);
        Assert.Same(m_slider, Focused);
        m_game.Do(() => m_top.RemoveItem(3));
        m_game.Frames(1);
        Assert.True(m_spin.IsInside);
    }

    [Fact]
    public void MoveUpAndDownHandFocusAcrossContainers()
    {
        NestedMenu();
        // Up on the first item has nowhere to go inside, so the top container raises MoveUp for
        // its parent and focus stays on Fire.
        m_game.Press(Buttons.A, Buttons.DPadUp);
        Assert.True(m_top.MoveUp);
        Assert.Same(m_fire, Focused);
        m_game.Press(Buttons.DPadDown, Buttons.DPadDown);
        Assert.Same(m_pick, Focused);
        // The choice's last row hands over to the spin container's first item, its last to
        // the slider; past the slider the menu asks its own parent.
        m_game.Press(Buttons.DPadDown, Buttons.DPadDown);
        Assert.Same(m_a, Focused);
        m_game.Press(Buttons.DPadDown, Buttons.DPadDown);
        Assert.Same(m_slider, Focused);
        // MoveDown only turns true once down is pressed while the last item, the slider, has
        // focus.
        Assert.False(m_top.MoveDown);
        m_game.Press(Buttons.DPadDown);
        Assert.True(m_top.MoveDown);
        Assert.Same(m_slider, Focused);
        // Coming back up lands on the spin container's last item, then the choice's last row.
        m_game.Press(Buttons.DPadUp);
        Assert.Same(m_b, Focused);
        // From B, up reaches A and then the choice's last row, so A chooses 2; one more up gives
        // row 1.
        m_game.Press(Buttons.DPadUp, Buttons.DPadUp, Buttons.A);
        Assert.Same(m_pick, Focused);
        Assert.Equal(2, m_chosen);
        m_game.Press(Buttons.DPadUp, Buttons.A);
        Assert.Equal(1, m_chosen);
        // No A landed on Fire or on the spin container's A button in this walk.
        Assert.Equal(0, m_fired);
    }

    /// <summary>
    /// Left moves the value down, right up, at its speed per second of holding, within its bounds.
    /// </summary>
    [Fact]
    public void SliderMovesAtItsSpeedWithinItsBounds()
    {
        WidgetHost host = NestedMenu();
        // The slider alone gets input now, outside the menu's focus handling.
        host.Input = t => m_slider.HandleInput(t);
        // HoldingLeft/HoldingRight: the left stick's lean, the triggers left alone.
        GamePadState left = new GamePadState(new Vector2(-1, 0), Vector2.Zero, 0, 0, new Buttons[0]);
        GamePadState right = new GamePadState(new Vector2(1, 0), Vector2.Zero, 0, 0, new Buttons[0]);
        // Skips the frame lengths recorded while the menu was built.
        int before = host.Seconds.Count;
        m_game.Hold(left, 2);
        float expected = 5;
        // Replays the slider's rule over the two held frames, lowering by 50 × frame seconds and
        // clamping at 0. Two frames of 1/60 s give 5 − 0.83 − 0.83 ≈ 3.33.
        foreach (float s in host.Seconds.Skip(before).Take(2))
        {
            expected = Math.Max(0, expected - 50 * s);
        }
        Assert.Equal(expected, m_slid, 3);

        GamePadStandIn.SetState(PlayerIndex.One, right);
        // Sums frame lengths from entry before + 3 until 0.3 s. At 50 per second that is 15 units,
        // far more than the rise from about 3.3 to 10, so the value must sit at the upper bound.
        while (host.Seconds.Skip(before + 3).Sum() < 0.3f)
        {
            m_game.Frames(1);
        }
        Assert.Equal(10, m_slid);
        // One frame of left leaning moves it off the bound.
        m_game.Hold(left, 1);
        Assert.True(m_slid < 10);
    }

    static Rectangle Source(SpriteInstance s)
    {
        // The sprite's private source rectangle: where its icon is cut from the strip.
        return (Rectangle)typeof(SpriteInstance).GetField("m_source", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);
    }

    [Fact]
    public void ActivatorsIconsAndListItemsAnswerThePad()
    {
        WidgetHost host = NestedMenu();
        int a = 0, x = 0, released = 0, image = 0, server = 0;
        Screens.MenuContainer list = null;
        ServerSelectionItem row = null;
        m_game.Do(() =>
        {
            // A and X are each wired to their own counter on one activator; the asserts below
            // count them separately.
            GenericAcivator jump = new GenericAcivator(Buttons.A, () => a++, "Jump", BUTTON_TYPES.A);
            jump.AddButton(Buttons.X, () => x++, BUTTON_TYPES.X);
            Menu.MenuContainer hints = new Menu.MenuContainer("Hints");
            hints.AddItem(jump);
            hints.AddItem(new GenericReleaseAcivator(Buttons.B, () => released++));
            hints.SetRenderScale();

            // The session's properties are written through reflection: host tag, three gamers, and
            // a quality of service built with a 250 ms value by its non-public constructor.
            AvailableNetworkSession session = new AvailableNetworkSession();
            typeof(AvailableNetworkSession).GetProperty("HostGamertag").SetValue(session, "Host");
            typeof(AvailableNetworkSession).GetProperty("CurrentGamerCount").SetValue(session, 3);
            typeof(AvailableNetworkSession).GetProperty("QualityOfService").SetValue(session,
                Activator.CreateInstance(typeof(QualityOfService), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { TimeSpan.FromMilliseconds(250) }, null));
            row = new ServerSelectionItem(session, () => server++);
            list = new Screens.MenuContainer();
            // The image item is first and the server row second, so one down moves from one to the
            // other.
            list.AddItem(new ImageDescriptionItem(TextureContainer.GetSprite("images/arrow"), new List<string> { "one", "two" }, () => image++));
            list.AddItem(row);

            host.Input = t => { hints.HandleInput(t); list.HandleInput(t); };
            host.Tick = t => list.Update(t);
            host.Paint = t => { hints.Draw(t); list.Draw(t); };
        });

        // Three frames with B up give three release calls, and three held frames add only one
        // more.
        m_game.Frames(3);
        Assert.Equal(3, released);
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.B), 3);
        Assert.Equal(4, released);
        // Holding A counts one Jump and also activates the list's first item, the image; the X
        // press counts once.
        m_game.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), 3);
        m_game.Press(Buttons.X);
        Assert.Equal(new[] { 1, 1, 1, 0 }, new[] { a, x, image, server });
        m_game.Press(Buttons.DPadDown, Buttons.A);
        Assert.Equal(new[] { 1, 1 }, new[] { image, server });
        Assert.True(row.IsActivated);
        // Its square is half way from green to red at 250 ms.
        SpriteInstance square = (SpriteInstance)typeof(ServerSelectionItem).GetField("m_spr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(row);
        // Half red plus half lime per channel gives the halfway colour.
        Assert.Equal(new Color(Color.Red.ToVector3() * 0.5f + Color.Lime.ToVector3() * 0.5f), square.Color);

        // Icon i of the strip at x = 31i + 1 (30 px), or 47i + 1 (46 px) in the big one.
        m_game.Do(() =>
        {
            Assert.Null(ButtonManager.GetButton(BUTTON_TYPES.NIL));
            Assert.Equal(new Rectangle(1, 1, 30, 30), Source(ButtonManager.GetButton(BUTTON_TYPES.A)));
            // RS sits at index 4, so x = 4 × 31 + 1 = 125; LT at index 10 of the big strip gives x
            // = 10 × 47 + 1 = 471.
            Assert.Equal(new Rectangle(4 * 31 + 1, 1, 30, 30), Source(ButtonManager.GetButton(BUTTON_TYPES.RS)));
            Assert.Equal(new Rectangle(10 * 47 + 1, 1, 46, 46), Source(ButtonManager.GetButtonBig(BUTTON_TYPES.LT)));
            Assert.True(ButtonManager.GetButton(BUTTON_TYPES.DPAD_UD).FlatColor);
        });
    }
}
