// Stands in for XNA's GamerServices (Microsoft.Xna.Framework.GamerServices): sign-in, Guide,
// marketplace. This machine has one profile, signed in on PlayerIndex.One and not signed in to
// Live. The Guide's overlays show nothing: they record what they were asked, for tests to read.
// The system keyboard answers with Guide.KeyboardInputText, or the caller's default text.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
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
        public bool AllowPurchaseContent { get; set; } = true;
        public bool AllowOnlineSessions { get; set; } = true;
        public GamerPrivilegeSetting AllowCommunication { get; set; } = GamerPrivilegeSetting.Everyone;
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

    public static class Guide
    {
        /// <summary>
        /// XNA's test switch. The billing stand-in answers "trial", so it starts true; only a
        /// test sets it false.
        /// </summary>
        public static bool SimulateTrialMode = true;

        /// <summary>
        /// The text the system keyboard answers with; null answers with the caller's default.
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
        /// The overlays show nothing, so the Guide is never over the game.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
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
        /// Answers at once: the callback runs before this returns.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            string text = KeyboardInputText != null ? KeyboardInputText : defaultText;
            IAsyncResult result = new CompletedAsyncResult(text, state);
            if (callback != null)
            {
                callback(result);
            }
            return result;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)((CompletedAsyncResult)result).Result;
        }
    }
}
