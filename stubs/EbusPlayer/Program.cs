// Stand-in for the eBUS player, which can't be had on this machine: the tray app launches it from
// <install folder>/utilities/ebus/eBusPlayer64.exe and waits for it to end. It stays until it is
// ended with Ctrl+C or kill.
namespace EbusPlayer
{
    using System;
    using System.Threading;

    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("eBUS player stand-in running; end it with Ctrl+C or kill.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
