// Stands in for XNA's GamerServices (Microsoft.Xna.Framework.GamerServices): sign-in, Guide,
// marketplace. This machine has one profile, signed in on PlayerIndex.One and not signed in to
// Live. The marketplace and message overlays show nothing: they record what they were asked,
// for tests to read. The system keyboard answers with Guide.KeyboardInputText when a test sets
// it; otherwise it takes what is typed into the game window (its prompt shows in the window
// title) until Enter, Escape (cancel) or KeyboardWaitSeconds without a key, and answers with
// the caller's default when nothing was typed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            Game.Window.TextInput += Guide.OnTextInput;
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            Guide.UpdateKeyboard(Game.Window);
            base.Update(gameTime);
        }
    }

    public enum GamerPrivilegeSetting
    {
        Blocked,
        FriendsOnly,
        Everyone
    }

    /// <summary>
    /// A read-only view over a live list of gamers: changes to the list show through.
    /// </summary>
    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        public GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }

    public abstract class Gamer
    {
        static GamerCollection<SignedInGamer> m_signedInGamers;

        protected Gamer()
        {
        }

        public string Gamertag { get; set; }

        /// <summary>
        /// The profiles signed in on this machine: one, on PlayerIndex.One. A test changes it
        /// through its settable members.
        /// </summary>
        public static GamerCollection<SignedInGamer> SignedInGamers
        {
            get
            {
                if (m_signedInGamers == null)
                {
                    List<SignedInGamer> gamers = new List<SignedInGamer>();
                    gamers.Add(new SignedInGamer(PlayerIndex.One));
                    m_signedInGamers = new GamerCollection<SignedInGamer>(gamers);
                }
                return m_signedInGamers;
            }
        }
    }

    /// <summary>
    /// What the account is allowed; the callers consult it only once IsSignedInToLive is true.
    /// </summary>
    public class GamerPrivileges
    {
        public GamerPrivileges()
        {
            AllowPurchaseContent = true;
            AllowOnlineSessions = true;
            AllowCommunication = GamerPrivilegeSetting.Everyone;
        }

        public bool AllowPurchaseContent { get; set; }
        public bool AllowOnlineSessions { get; set; }
        public GamerPrivilegeSetting AllowCommunication { get; set; }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();

            // Two copies of the game on this machine show two names.
            string tag = Environment.GetEnvironmentVariable("MINENSHOOT_GAMERTAG");
            Gamertag = string.IsNullOrEmpty(tag) ? "Player" + (Environment.ProcessId % 1000) : tag;
        }

        public PlayerIndex PlayerIndex { get; set; }

        public bool IsSignedInToLive { get; set; }

        public GamerPrivileges Privileges { get; private set; }

        /// <summary>
        /// An offline profile has no friends list, so this is empty.
        /// </summary>
        public GamerCollection<Gamer> GetFriends()
        {
            return new GamerCollection<Gamer>(new List<Gamer>());
        }
    }

    /// <summary>
    /// The result of a stand-in call that finished at once: Begin… has already done the work.
    /// </summary>
    internal class CompletedAsyncResult : IAsyncResult
    {
        public CompletedAsyncResult(object result, object state)
        {
            Result = result;
            AsyncState = state;
        }

        public object Result { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }

    /// <summary>
    /// The stand-in keyboard while it is open: the keys typed into the game window so far.
    /// </summary>
    internal class KeyboardInput : IAsyncResult
    {
        public KeyboardInput(string title, string defaultText, AsyncCallback callback, object state)
        {
            Title = title;
            DefaultText = defaultText;
            Callback = callback;
            AsyncState = state;
            Typed = new StringBuilder();
            SinceLastKey = Stopwatch.StartNew();
        }

        public string Title;
        public string DefaultText;
        public AsyncCallback Callback;
        public StringBuilder Typed;
        public Stopwatch SinceLastKey;
        public string WindowTitle;
        public bool Ended;
        public bool Cancelled;
        public string Result;

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(IsCompleted); } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; set; }
    }

    public static class Guide
    {
        /// <summary>
        /// XNA's test switch. The billing stand-in answers "trial", so it starts true; only a
        /// test sets it false.
        /// </summary>
        public static bool SimulateTrialMode = true;

        /// <summary>
        /// The text the system keyboard answers with at once; null opens the stand-in keyboard.
        /// </summary>
        public static string KeyboardInputText;

        /// <summary>
        /// Who last opened the marketplace; null until someone does.
        /// </summary>
        public static PlayerIndex? LastMarketplaceRequest;

        /// <summary>
        /// The last message composed and its preset recipients (null when none were given).
        /// </summary>
        public static string LastComposeMessage;
        public static List<Gamer> LastComposeRecipients;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// Seconds the stand-in keyboard waits for the next key before it answers.
        /// </summary>
        public static double KeyboardWaitSeconds = 5;

        static KeyboardInput m_keyboard;

        /// <summary>
        /// The overlays show nothing; only the stand-in keyboard is over the game while it is open.
        /// </summary>
        public static bool IsVisible
        {
            get { return m_keyboard != null; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            LastMarketplaceRequest = player;
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            LastComposeMessage = text;
            LastComposeRecipients = recipients == null ? null : new List<Gamer>(recipients);
        }

        /// <summary>
        /// With KeyboardInputText set it answers at once: the callback runs before this returns.
        /// Otherwise the keyboard opens and UpdateKeyboard answers later.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            if (KeyboardInputText == null)
            {
                m_keyboard = new KeyboardInput(title, defaultText, callback, state);
                return m_keyboard;
            }
            IAsyncResult result = new CompletedAsyncResult(KeyboardInputText, state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            KeyboardInput keyboard = result as KeyboardInput;
            if (keyboard != null)
            {
                return keyboard.Result;
            }
            return (string)((CompletedAsyncResult)result).Result;
        }

        /// <summary>
        /// The game window's typed characters: Enter ends, Escape cancels, Backspace rubs out.
        /// </summary>
        internal static void OnTextInput(object sender, TextInputEventArgs e)
        {
            KeyboardInput keyboard = m_keyboard;
            if (keyboard == null || keyboard.Ended)
            {
                return;
            }
            keyboard.SinceLastKey.Restart();
            if (e.Character == '\r' || e.Character == '\n')
            {
                keyboard.Ended = true;
            }
            else if (e.Character == (char)27)
            {
                keyboard.Ended = true;
                keyboard.Cancelled = true;
            }
            else if (e.Character == '\b')
            {
                if (keyboard.Typed.Length > 0)
                {
                    keyboard.Typed.Length--;
                }
            }
            else if (!char.IsControl(e.Character))
            {
                keyboard.Typed.Append(e.Character);
            }
        }

        /// <summary>
        /// Once a frame: shows the prompt in the window title and answers once the typing ends.
        /// A cancelled keyboard answers null, as XNA's does.
        /// </summary>
        internal static void UpdateKeyboard(GameWindow window)
        {
            KeyboardInput keyboard = m_keyboard;
            if (keyboard == null)
            {
                return;
            }
            if (keyboard.WindowTitle == null)
            {
                // A window the game never titled reads null and shows its program's name.
                keyboard.WindowTitle = window.Title ?? Assembly.GetEntryAssembly().GetName().Name;
            }
            if (!keyboard.Ended && keyboard.SinceLastKey.Elapsed.TotalSeconds < KeyboardWaitSeconds)
            {
                window.Title = keyboard.Title + ": " + keyboard.Typed + "_";
                return;
            }
            window.Title = keyboard.WindowTitle;
            m_keyboard = null;
            if (!keyboard.Cancelled)
            {
                keyboard.Result = keyboard.Typed.Length > 0 ? keyboard.Typed.ToString() : keyboard.DefaultText;
            }
            keyboard.IsCompleted = true;
            if (keyboard.Callback != null)
            {
                keyboard.Callback(keyboard);
            }
        }
    }
}
