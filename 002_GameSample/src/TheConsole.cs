/*
 * Static message helper; the single-argument addMessage forwards its text straight to UICombat's
 * combat message list.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GameSample
{
    class TheConsole
    {
        #region ============================== CONSTRUCTORS ==============================
        public TheConsole() { }
        #endregion

        #region ============================== INTERESTING FUNCTIONS =====================
        private void clear() { }

        /// <summary>
        /// Calls UICombat without a color argument.
        /// </summary>
        public static void addMessage(string message)
        {
            UICombat.Get.addMessage(message);
        }

        public static void addMessage(string message, bool wait) { }

        public static void addMessage(string message, bool wait, bool redraw) { }
        #endregion
    }
}
