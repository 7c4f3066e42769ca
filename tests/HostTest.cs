using System;
using System.IO;
using System.Linq;
using System.Threading;
using GTA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VehiclesKeeperV.Tests
{
    /// <summary>
    /// Runs the script as the stand-in host does, in a new working folder holding the shipped settings file.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string DIR = Path.Combine(Path.GetTempPath(), "vks-" + Guid.NewGuid().ToString("N"));
        private readonly string START_DIR = Environment.CurrentDirectory;
        private StringWriter OUT;
        private ScriptHost.ScriptHost HOST;

        protected HostTest()
        {
            Directory.CreateDirectory(DIR + "/scripts/VehiclesKeeperV");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scripts/VehiclesKeeperV/VehiclesKeeperV.ini"), INI);
            Environment.CurrentDirectory = DIR;
            Start();
        }

        protected string INI { get { return DIR + "/scripts/VehiclesKeeperV/VehiclesKeeperV.ini"; } }
        protected string SAVES { get { return DIR + "/scripts/VehiclesKeeperV/Saves/"; } }

        // We start the game again in the same folder, as a player who quits and comes back.
        protected string Start()
        {
            OUT = new StringWriter();
            HOST = new ScriptHost.ScriptHost(OUT);
            return OUT.ToString();
        }

        protected string Do(params string[] commands)
        {
            int from = OUT.GetStringBuilder().Length;
            foreach (string command in commands)
            {
                HOST.Execute(command);
            }
            return OUT.ToString().Substring(from);
        }

        // We save vehicle I from its seat and get out; the pause keeps the time-based IDs apart.
        protected string Save(int i)
        {
            Thread.Sleep(2);
            return Do("enter " + i, "key F9", "exit");
        }

        protected static Vehicle Vehicle(string name)
        {
            return World.Vehicles.Single(v => v.DisplayName == name);
        }

        protected string[] Saved(string character = "Franklin")
        {
            return Directory.GetFiles(SAVES + character).Select(Path.GetFileName).ToArray();
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = START_DIR;
            Directory.Delete(DIR, true);
        }
    }
}
