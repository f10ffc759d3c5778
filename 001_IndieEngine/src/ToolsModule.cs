/*
 * ToolsModule exposes the most recently constructed instance through Get, plus an EditorLaunched
 * flag that only this class can set.
 */
namespace IndieEngine
{
    public class ToolsModule
    {
        private static ToolsModule instance;
        public static ToolsModule Get { get { return instance; } }

        public bool EditorLaunched { get; private set; }

        public ToolsModule()
        {
            instance = this; 
        }

        public void LaunchEditor()
        {
        }

        public void CloseEditor()
        {
        }
    }

    class DebugTools
    {
    }
}
