/*
 * Answers platform questions from the operating system and the Xbox Guide, and wraps purchase and
 * gamer-name lookups. IsXbox and IsPC read the same platform check, so exactly one of them is
 * true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace IndieEngine
{
    public static class PlatformModule
    {
        public static bool IsXbox
        {
            get { return System.Environment.OSVersion.Platform == System.PlatformID.Xbox; }

        }
        public static bool IsPC
        {
            get { return !(System.Environment.OSVersion.Platform == System.PlatformID.Xbox); }
        }
        /// <summary>
        /// Always returns true.
        /// </summary>
        public static bool IsFinal
        {
            get
            {
                return true;
            }
        }

        private static bool isFullGameUnlocked = false;

        /// <summary>
        /// True whenever the Guide reports that the game is not in trial mode.
        /// </summary>
        public static bool IsFullGameUnlocked
        {
            get
            {
                return !Guide.IsTrialMode;
            }
        }
        /// <summary>
        /// Opens the marketplace only for a gamer signed in on that index who is on LIVE and
        /// allowed to buy content. Otherwise, or if any call inside the try throws, it starts a
        /// non-blocking Guide message box with a single OK button and no callback.
        /// </summary>
        public static void buy(PlayerIndex playerIndex)
        {
            try
            {
                SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];

                if (gamer == null || !gamer.IsSignedInToLive || !gamer.Privileges.AllowPurchaseContent)
                {
                    // Thrown only to reach the shared error message in the catch block.
                    throw new System.Exception();
                }
                Guide.ShowMarketplace(playerIndex);
            }
            catch (System.Exception)
            {
                string[] options = new string[] { "OK" };
                Guide.BeginShowMessageBox("Error",
                    "Current profile is not privileged to buy. \nPlease sign in with a privileged LIVE profile.",
                    options,
                    0,
                    MessageBoxIcon.Warning,
                    null,
                    null);
            }
        }

        public static void tellAFriend()
        {
        }

        public static void updatePresence()
        {
        }

        /// <summary>
        /// A null controller stands for an AI player. Otherwise the controller type is cast to a
        /// PlayerIndex to look up a signed-in gamer's gamertag, falling back to a label for the
        /// controller type.
        /// </summary>
        public static string GetGamerName(Controller controller)
        {
            if (controller == null)
            {
                return "AI Player";
            }

            if (Gamer.SignedInGamers[(PlayerIndex)controller.GetControllerType] != null)
            {
                return Gamer.SignedInGamers[(PlayerIndex)controller.GetControllerType].Gamertag;
            }
            return appendControllerType(controller);
        }

        /// <summary>
        /// Types other than the keyboard and the four pads get an empty string.
        /// </summary>
        private static string appendControllerType(Controller controller)
        {
            if (controller.GetControllerType == Controller.ControllerType.Keyboard)
            {
                return "Keyboard Player";
            }
            if (controller.GetControllerType == Controller.ControllerType.Pad1)
            {
                return "Pad1 Player";
            }
            if (controller.GetControllerType == Controller.ControllerType.Pad2)
            {
                return "Pad2 Player";
            }
            if (controller.GetControllerType == Controller.ControllerType.Pad3)
            {
                return "Pad3 Player";
            }
            if (controller.GetControllerType == Controller.ControllerType.Pad4)
            {
                return "Pad4 Player";
            }
            return "";
        }

    }
}
