// Stand-in for XNA's GamerServices (the Guide, the marketplace and the signed-in gamers), a billing
// and sign-in service that MonoGame does not have. It answers unpaid: the game is in trial mode,
// the marketplace sells nothing and no gamer is signed in. Message boxes are written to the console.
using System;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        private static bool isTrialMode = true;

        /// <summary>
        /// Always true here: nothing is ever bought. Only a test's own call may set it.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return isTrialMode || SimulateTrialMode; }
            set { isTrialMode = value; }
        }

        public static bool SimulateTrialMode { get; set; }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, System.Collections.Generic.IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            IAsyncResult result = new CompletedResult(state);
            if (callback != null)
                callback(result);
            return result;
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class Gamer
    {
        public string Gamertag { get; set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    /// <summary>
    /// No one signs in, so every index gives null.
    /// </summary>
    public class SignedInGamerCollection
    {
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    /// <summary>
    /// An asynchronous call that has already finished.
    /// </summary>
    public class CompletedResult : IAsyncResult
    {
        private readonly System.Threading.ManualResetEvent waitHandle = new System.Threading.ManualResetEvent(true);

        public CompletedResult(object state) { AsyncState = state; }

        public object AsyncState { get; private set; }
        public System.Threading.WaitHandle AsyncWaitHandle { get { return waitHandle; } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
