// Stand-in for the game's server: sign-in over HTTP and the quick-match protocol over TCP, on this machine.
using System.Threading;

public static class Program
{
    /// <summary>
    /// Serves until the process is killed (standard input may be /dev/null in the background).
    /// </summary>
    public static void Main()
    {
        GameServer.Start();
        Thread.Sleep(Timeout.Infinite);
    }
}
