// Stand-in for the phone running the tile app: the console phone of stubs/WindowsPhone with MegaTile2's
// App. Options: --reset, --uri URI.
using System;
using ConsolePhone;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Phone.Current.Run(() => new MegaTile2.App(), args, Console.In, Console.Out);
        }
    }
}
