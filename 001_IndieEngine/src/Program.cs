/*
 * Starts the game: with no command-line arguments it substitutes a default scene, a 1024x768
 * screen and a test flag, then runs an IndieGame built from them and disposes it when Run returns.
 */
namespace IndieEngine
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                args = new string[]{
                    "-scene=\"scenes/too_complex.document\"",
                    "-screenwidth=\"1024\"",
                    "-screenheight=\"768\"",
                    "-test"
                };
            }
            using (IndieGame game = new IndieGame(args))
            {
                game.Run();
            }
        }
    }
}
