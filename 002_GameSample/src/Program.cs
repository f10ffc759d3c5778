using System;

namespace GameSample
{
#if WINDOWS || XBOX
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            using (TheGame game = new TheGame(args))
            {
                game.Run();
            }
        }
    }
#endif
}
