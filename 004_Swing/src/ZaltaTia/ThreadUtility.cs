/*
 * Reports whether the current thread's managed thread ID equals 1.
 */
using System.Threading;

namespace ZaltaTia
{
    public static class ThreadUtility
    {
        public static bool isMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == 1; }
        }
    }
}
