/*
 * The start: runs the Portal stand-in on a loopback port, points the device's HTTP proxy at it,
 * launches the app's MainLauncher activity, then reads one command a line and prints the screen
 * after each. The commands are listed in README.md.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using Android.App;
using AndroidHost;
using Lanrora.ClassActivity;
using Portal;

namespace Launcher
{
    public class Launcher
    {
        static string portal;

        /// <summary>A new device with the app, started at the given activity or the MainLauncher.</summary>
        public void Start(Type first = null)
        {
            portal ??= PortalServer.Start();
            HttpClient.DefaultProxy = new WebProxy(portal);
            Device.Reset(typeof(MainActivity).Assembly);
            Device.Launch(first);
            Device.WaitIdle();
        }

        /// <summary>Runs one command; false for quit.</summary>
        public bool Execute(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var rest = words.Skip(1).ToArray();
            switch (words.FirstOrDefault())
            {
                case "tap": Device.Tap(rest[0]); break;
                case "type": Device.Type(rest[0], string.Join(" ", rest.Skip(1))); break;
                case "done": Device.Done(rest[0]); break;
                case "back": Device.Back(); break;
                case "home": Device.Home(); break;
                case "dialog": Device.PressDialog(rest[0] == "positive"); break;
                case "link": Device.Link(rest[0]); break;
                case "upload": Device.Upload(); break;
                case "result" when rest[0] == "ok": Device.Result(Result.Ok, rest.Skip(1).ToArray()); break;
                case "result" when rest[0] == "photo": Device.Result(Result.Ok); break;
                case "result": Device.Result(Result.Canceled); break;
                case "grant": case "deny": Device.Permission(words[0] == "grant"); break;
                case "online": case "offline": Device.Online = words[0] == "online"; break;
                case "install": Device.Installed.Add(rest[0]); break;
                case "push": Device.Push(rest.Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1])); break;
                case "notification": Device.TapNotification(int.Parse(rest[0])); break;
                case "restart": Device.Launch(); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest[0], CultureInfo.InvariantCulture))); break;
                case "screen": case null: break;
                case "quit": return false;
                default: Console.WriteLine("unknown command: " + words[0]); break;
            }
            Device.WaitIdle();
            return true;
        }

        static void Main()
        {
            var launcher = new Launcher();
            launcher.Start();
            Console.WriteLine(Device.Screen());
            for (string line; (line = Console.ReadLine()) != null;)
            {
                try
                {
                    if (!launcher.Execute(line)) break;
                }
                catch (Exception e)
                {
                    Console.WriteLine("cannot do that now: " + e.Message);
                }
                Console.WriteLine(Device.Screen());
            }
        }
    }
}
