// Stands in for the imagery service: runs ImageryServer on 127.0.0.1:{port} until Enter or until killed.
// Usage: ImageryServices.exe port [dataFolder]   (dataFolder defaults to the data folder beside the exe)
using System;
using System.Threading;

namespace ImageryServices
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("Usage: ImageryServices.exe port [dataFolder]");
                return 2;
            }
            var server = new ImageryServer { Log = true };
            server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Imagery service stand-in listening on " + server.BaseUrl + " (Enter stops it)");
            // with no console input (started in the background) keep serving until killed
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            server.Stop();
            return 0;
        }
    }
}
