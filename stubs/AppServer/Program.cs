// Stand-in for the application server: listens on args[0] (host:port) for the service args[1]
// and runs until stopped.
namespace AppServer
{
    using System;
    using System.Threading;

    public static class Program
    {
        public static void Main(string[] args)
        {
            new Listener(args[0], args[1], Console.Out);
            Console.WriteLine("AppServer listening on net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
