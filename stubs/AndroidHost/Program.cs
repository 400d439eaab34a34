// The host's command line: starts the app (DorneLor, or the app assembly given as argument) and reads the user's
// commands from standard input, printing the screen after each.
using System;
using System.Reflection;
using System.Text;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            var host = args.Length > 0 ? new Host(Assembly.LoadFrom(args[0])) : new Host();
            Console.WriteLine(host.Start());
            string line;
            while (!host.Finished && (line = Console.ReadLine()) != null)
            {
                Console.WriteLine(host.Execute(line));
            }
            return 0;
        }
    }
}
