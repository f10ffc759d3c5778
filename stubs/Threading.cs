// Stand-in for Thread.SetProcessorAffinity, which only the Xbox 360 build of XNA had. Elsewhere
// the operating system places the threads, so the call does nothing.
namespace System.Threading
{
    public static class ThreadAffinityExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, int[] hardwareThreads) { }
    }
}
