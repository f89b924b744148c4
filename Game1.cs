/*
 * Boots the game on XNA: the constructor picks a back-buffer size from the adapter's aspect and
 * builds the shared camera. LoadContent then brings up the renderer, input, sound, screen, network
 * and save subsystems before it creates the start screen. Each frame, Update and Draw drive
 * ScreenStorage and SceneRenderer. The static game field, set in the constructor, lets static
 * helpers such as ExitGame reach the running instance. The account checks map the active or given
 * controller to a signed-in gamer and test that gamer's Live state and privileges before opening a
 * Guide dialog or an error screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Screens;
using Renderer;

public class Game1 : Microsoft.Xna.Framework.Game
{
    public const float GRAVITY = 10.0f;

    public Camera Camera;
    public GraphicsDeviceManager Graphics;
    
    SpriteBatch spriteBatch;

    TimeTracker m_updateTime;
    TimeTracker m_drawTime;

    public static Game1 game;

    public Game1()
    {
        // Set first so that ExitGame and other static callers can reach this instance as soon as
        // it exists.
        game = this;
        Graphics = new GraphicsDeviceManager(this);
        Graphics.GraphicsProfile = GraphicsProfile.HiDef;
        Content.RootDirectory = "Content";
        // This component keeps Gamer.SignedInGamers and the Guide services running, and the
        // account checks below read both.
        Components.Add(new GamerServicesComponent(this));

        Graphics.PreferMultiSampling = false;
        Graphics.SynchronizeWithVerticalRetrace = true;

        // With a variable time step, Update runs once per frame with the real elapsed time, and
        // the vertical sync set above paces frames to the display refresh.
        this.IsFixedTimeStep = false;

        int w, h;
        // Widescreen adapters get 1280x720 and others get 1024x768. The same w and h feed the
        // camera's aspect ratio, so 1280/720 gives about 1.78 and 1024/768 gives about 1.33.
        if (GraphicsAdapter.DefaultAdapter.IsWideScreen)
        {
            h = 720;
            w = 1280;
        }
        else
        {
            h = 768;
            w = 1024;
        }

        Graphics.PreferredBackBufferHeight = h;
        Graphics.PreferredBackBufferWidth = w;

        // The float cast keeps the aspect ratio from integer division (1280 / 720 would give 1).
        // The projection draws only between 0.1 and 90 units from the camera.
        Camera = new Camera(Vector3.Zero, Game1.GRAVITY, 0, 0, Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, (float)w / h, 0.1f, 90.0f));
    }

    static bool isTrial = true;

    /// <summary>
    /// Allows the game to perform any initialization it needs to before starting to run.
    /// This is where it can query for any required services and load any non-graphic
    /// related content.  Calling base.Initialize will enumerate through any components
    /// and initialize them as well.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
    }

    /// <summary>
    /// LoadContent will be called once per game and is the place to load
    /// all of your content.
    /// </summary>
    protected override void LoadContent()
    {
        // Update and Draw keep separate trackers, each fed only by its own GameTime.
        m_updateTime = new TimeTracker();
        m_drawTime = new TimeTracker();

        // The instanced-model effect must be loaded before GeometricPrimitive.InitEffect, which
        // receives it.
        Effect effect = Content.Load<Effect>("InstancedModel");
        TextureContainer.Initialize(GraphicsDevice, this.Content);
        Primitives3D.GeometricPrimitive.InitEffect(effect);
        IsMouseVisible = true;
        RandomGen.Init();

        ControlManager.Initialize();
        SceneRenderer.Initialize(GraphicsDevice, this.Content);
        SoundManager.Initialize(this.Content);
        ScreenStorage.Initialize(this);
        Networking.NetworkHandler.Init();
        RandomGen.Init();
        ParticleManager.Initialize();

        SaveManager.InitLoad();

        MapTools.CharacterModelsContainer.Init();
        // Created after the texture, renderer and primitive setup above, because its constructor
        // fetches sprites from TextureContainer and builds the backdrop from SceneRenderer's
        // graphics device.
        new StartScreen(GraphicsDevice, Camera, this);

        // Pauses the MP3 player unless the saved BuildMusic setting is on.
        Game1.PlayAmbientTrack();
        CustomAvatarAnimation.AnimatedAvatarHandler avHandler = new CustomAvatarAnimation.AnimatedAvatarHandler();
        avHandler.LoadContent(Content);

        SaveManager.InitLoad();
        // Pitch inversion and sensitivity come from the save data loaded just above.
        Camera.InvertPitch = SaveManager.InvertYAxis;
        Camera.Sensitivity = SaveManager.CamSensitivity;

        ItemPickup p = new ItemPickup();
    }

    /// <summary>
    /// UnloadContent will be called once per game and is the place to unload
    /// all content.
    /// </summary>
    protected override void UnloadContent()
    {
    }

    /// <summary>
    /// True when at least one gamer is signed in on any controller.
    /// </summary>
    public static bool CanStartSession()
    {
        return Gamer.SignedInGamers.Count > 0;
    }

    /// <summary>
    /// Allows the game to run logic such as updating the world,
    /// checking for collisions, gathering input, and playing audio.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Update(GameTime gameTime)
    {
        // The profile timer brackets the whole update, including base.Update for the registered
        // components.
        Profilehelper.StartTimer(ProfileTypes.Update);
        m_updateTime.Update(gameTime);

        // The music player is updated every frame and told whether the Guide is open, even while
        // the rest of the game is held.
        MusicPlayer.Mp3MusicPlayer.Update(m_updateTime, Guide.IsVisible);

        // While the Guide overlay is open, scene and input updates stop, so the game's screens
        // read no input.
        if (!Guide.IsVisible)
        {
            SceneRenderer.Update(m_updateTime);
            ControlManager.UpdateInput(gameTime);
            ScreenStorage.HandleInput(m_updateTime);
        }
        // Screens and sounds keep ticking under the Guide only in a networked session, so a local
        // game halts while a networked one continues.
        if (!Guide.IsVisible || Networking.NetworkHandler.IsNetworked)
        {
            ScreenStorage.Update(m_updateTime);
            SoundManager.Update(m_updateTime);
        }

        // base.Update runs the GamerServicesComponent and any other components after the game's
        // own logic.
        base.Update(gameTime);
        Profilehelper.EndTimer(ProfileTypes.Update);
    }

    /// <summary>
    /// This is called when the game should draw itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    public void DrawComponentsStart(TimeTracker gameTime)
    {
        // Screens draw first; the 3D scene and particles are rendered afterwards in
        // DrawComponentsEnd.
        ScreenStorage.Draw(gameTime);
    }

    public void DrawComponentsEnd(TimeTracker gameTime)
    {
        // The effect is set from SceneRenderer's current mode before the scene is rendered with
        // it.
        SceneRenderer.SetEffect(SceneRenderer.GetEffectMode());

        SceneRenderer.RenderScene();
        ParticleManager.Draw(gameTime);

        SceneRenderer.EndRendering();
        SceneRenderer.MoveCamera(SceneRenderer.GetCameraPosition(), 0f, 1f);
    }

    /// <summary>
    /// This is called when the game should draw itself.
    /// </summary>
    /// <param name="gameTime">Provides a snapshot of timing values.</param>
    protected override void Draw(GameTime gameTime)
    {
        Profilehelper.StartTimer(ProfileTypes.Draw);
        m_drawTime.Update(gameTime);

        // The sky-blue clear shows wherever nothing later draws.
        GraphicsDevice.Clear(Color.SkyBlue);
        
        // The order is Start, then End: screens first, then the scene, particles and end of
        // rendering.
        DrawComponentsStart(m_drawTime);
        DrawComponentsEnd(m_drawTime);
        
        base.Draw(gameTime);
        Profilehelper.EndTimer(ProfileTypes.Draw);
    }

    public static void ExitGame()
    {
        // Uses the instance stored by the constructor, so calling this before a Game1 exists would
        // throw on null.
        game.Exit();
    }

    public static void ShowPurchaseScreen(int controlIndex)
    {
        // The loop keeps the last signed-in gamer whose PlayerIndex matches. If none matches,
        // player stays null, and the check below treats that like a gamer without purchase rights.
        PlayerIndex p = ControlManager.GetPlayerIndex(controlIndex);
        SignedInGamer player = null;

        foreach (SignedInGamer signed in Gamer.SignedInGamers)
        {
            if (p == signed.PlayerIndex)
            {
                player = signed;
            }
        }

        // Purchase needs a gamer who is signed in to Live and has AllowPurchaseContent; any
        // failure shows the error screen instead of the Marketplace.
        if (player == null || !player.IsSignedInToLive || !player.Privileges.AllowPurchaseContent)
        {
            new Screens.GenericErrScreen(controlIndex, "The controller you are trying\nto use is not using an account\nthat can purchase XBox Indie Games.\nPlease use an XBox Live account\ncapable of purchasing content.");
        }
        else
        {
            Guide.ShowMarketplace(p);
        }
    }

    public static bool IsTrial()
    {
        return Guide.IsTrialMode;
    }

    public static void PlayAmbientTrack()
    {
        // With BuildMusic on, the player is left running; otherwise it is paused.
        if (SaveManager.BuildMusic)
            return;

        MusicPlayer.Mp3MusicPlayer.Pause();
    }

    static BackdropCubes m_cubes;

    /// <summary>
    /// Creates the backdrop on the first call and returns the same instance afterwards, so every
    /// caller shares one set of animated cubes. The first call needs SceneRenderer's device to
    /// exist.
    /// </summary>
    public static BackdropCubes GetBackdropCubes()
    {
        if (m_cubes == null)
        {
            m_cubes = new BackdropCubes(SceneRenderer.GetGraphicsDevice());
        }

        return m_cubes;
    }

    public bool CanPlayOnline()
    {
        // System-link play needs no Live account, so it is allowed without checking the gamer.
        if (Networking.NetworkHandler.AVAILTYPE == NetworkSessionType.SystemLink)
        {
            return true;
        }

        PlayerIndex p = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
        SignedInGamer player = null;

        foreach (SignedInGamer signed in Gamer.SignedInGamers)
        {
            if (p == signed.PlayerIndex)
            {
                player = signed;
            }
        }

        // Online play needs the active menu controller's gamer signed in to Live with
        // AllowOnlineSessions.
        if (player == null || !player.IsSignedInToLive || !player.Privileges.AllowOnlineSessions)
        {
            return false;
        }

        return true;
    }

    public void SendMessageToFriend(string text, bool toAll)
    {
        PlayerIndex p = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
        SignedInGamer player = null;

        foreach (SignedInGamer signed in Gamer.SignedInGamers)
        {
            if (p == signed.PlayerIndex)
            {
                player = signed;
            }
        }

        // Only Blocked fails the communication check; FriendsOnly and Everyone both pass.
        if (player == null || !player.IsSignedInToLive || player.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
        {
            new Screens.GenericErrScreen(ControlManager.ActiveMenuIndex, "The controller you are\ntrying to use is not using\nan account that can message\nother users.\nPlease use an XBox Live account\ncapable of messaging.");
        }
        else
        {
            // When toAll is set, the recipients are the gamer's friends; otherwise null is passed
            // as the recipient list.
            if (toAll)
            {
                Guide.ShowComposeMessage(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex),
                    text, player.GetFriends()); 
            }
            else
            {
                Guide.ShowComposeMessage(ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex),
                    text, null);
            }
        }
    }

    /// <summary>
    /// Uses the same gamer test as SendMessageToFriend but without the error screen, so callers can
    /// check before offering the action.
    /// </summary>
    public bool CanSendMessageToFriend()
    {
        PlayerIndex p = ControlManager.GetPlayerIndex(ControlManager.ActiveMenuIndex);
        SignedInGamer player = null;

        foreach (SignedInGamer signed in Gamer.SignedInGamers)
        {
            if (p == signed.PlayerIndex)
            {
                player = signed;
            }
        }

        if (player == null || !player.IsSignedInToLive || player.Privileges.AllowCommunication == GamerPrivilegeSetting.Blocked)
        {
            return false;
        }

        return true;
    }
}
