// Stand-in for the game and its script host: it creates the script, raises its frames and keys, and its typed
// commands do what the player does in the game. Every line it prints also goes to the debug window once opened.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using VehiclesKeeperV;

namespace ScriptHost
{
    public class ScriptHost
    {
        private const string HELP = @"commands:
  run [N]                         run N frames (1); every other command is followed by one frame
  key NAME                        press and release a key (F9, L, F12)
  spawn MODEL X Y Z [HEADING]     create a vehicle (adder, blista, buzzard, duster)
  set I NAME VALUE                set vehicle I's property (PrimaryColor MetallicRed, CustomPrimaryColor 10,20,30,
                                  NumberPlate ABC, Position 1,2,3, Speed 5, IsOnFire true, SubmergedLevel 1),
                                  mod level (Engine 3), toggle mod (Turbo true) or neon (Left true)
  delete I                        delete vehicle I, as a mission's clean-up does
  enter I | exit | drive X Y Z    get into vehicle I, get out, drive the current vehicle
  switch CHARACTER                switch to Franklin, Michael or Trevor
  mission start|end | die | respawn | arrest | release
  list                            the player, the vehicles, the weapons and the texts drawn in the last frame
  debug | help | quit";

        private readonly TextWriter OUT;
        private readonly Dictionary<string, Ped> CHARACTERS = new Dictionary<string, Ped>(StringComparer.OrdinalIgnoreCase);
        private Script SCRIPT;
        private DEBUG_FORM FORM;
        private Thread FORM_THREAD;
        private int NOTIFIED;
        private int SUBTITLED;

        // We start a new world with Franklin on foot, create the script as the game's host does and run the first frame.
        public ScriptHost(TextWriter output)
        {
            OUT = output;
            World.Vehicles.Clear();
            UI.Notifications.Clear();
            UI.Subtitles.Clear();
            Game.MissionFlag = false;
            Game.IsPlayerSwitchInProgress = false;
            Game.Player = new Player(Character("Franklin"));
            Run(() => SCRIPT = new Vks_Script());
            Frame();
        }

        public static void Main()
        {
            var host = new ScriptHost(Console.Out);
            host.Print("type help for the commands");
            string line;
            do
            {
                Console.Write("> ");
            }
            while ((line = Console.ReadLine()) != null && host.Execute(line));
        }

        private Ped Player { get { return Game.Player.Character; } }

        private Ped Character(string name)
        {
            if (!CHARACTERS.ContainsKey(name))
            {
                CHARACTERS[name] = new Ped((PedHash)Enum.Parse(typeof(PedHash), name, true));
            }
            return CHARACTERS[name];
        }

        public void Print(string line)
        {
            OUT.WriteLine(line);
            if (FORM != null)
            {
                FORM.BeginInvoke(new Action(() => FORM.DisplayText(line)));
            }
        }

        // An exception out of the script ends it, as in the game.
        private void Run(Action action)
        {
            Exception error = null;
            try
            {
                action();
            }
            catch (Exception e)
            {
                error = e;
                SCRIPT = null;
            }
            foreach (string text in UI.Notifications.Skip(NOTIFIED))
            {
                Print("[notification] " + text);
            }
            foreach (string text in UI.Subtitles.Skip(SUBTITLED))
            {
                Print("[subtitle] " + text);
            }
            NOTIFIED = UI.Notifications.Count;
            SUBTITLED = UI.Subtitles.Count;
            if (error != null)
            {
                Print("SCRIPT ENDED: " + error);
            }
        }

        private void Frame()
        {
            if (SCRIPT != null)
            {
                Run(SCRIPT.RaiseTick);
            }
        }

        private Vehicle At(string index)
        {
            return World.Vehicles[int.Parse(index)];
        }

        private static float F(string value)
        {
            return float.Parse(value, CultureInfo.InvariantCulture);
        }

        private static object Parse(Type type, string value)
        {
            string[] parts = value.Split(',');
            if (type.IsEnum)
            {
                return Enum.Parse(type, value, true);
            }
            if (type == typeof(Color))
            {
                return Color.FromArgb(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
            }
            if (type == typeof(Vector3))
            {
                return new Vector3(F(parts[0]), F(parts[1]), F(parts[2]));
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private void Set(Vehicle vehicle, string name, string value)
        {
            var property = typeof(Vehicle).GetProperty(name);
            VehicleMod mod;
            VehicleToggleMod toggle;
            VehicleNeonLight neon;
            if (property != null && property.CanWrite)
            {
                property.SetValue(vehicle, Parse(property.PropertyType, value));
                return;
            }
            vehicle.InstallModKit();
            if (Enum.TryParse(name, true, out mod))
            {
                vehicle.SetMod(mod, int.Parse(value), false);
            }
            else if (Enum.TryParse(name, true, out toggle))
            {
                vehicle.ToggleMod(toggle, bool.Parse(value));
            }
            else if (Enum.TryParse(name, true, out neon))
            {
                vehicle.SetNeonLightsOn(neon, bool.Parse(value));
            }
            else
            {
                Print("no such property: " + name);
            }
        }

        private void List()
        {
            Print(string.Format("player: {0}, in {1}, {2}{3}{4}", (PedHash)(uint)Player.Model.Hash, Player.IsInVehicle() ? World.Vehicles.IndexOf(Player.CurrentVehicle).ToString() : "no vehicle",
                Player.IsDead ? "dead" : "alive", Game.Player.IsBeingArrested ? ", arrested" : "", Game.MissionFlag ? ", in a mission" : ""));
            for (int i = 0; i < World.Vehicles.Count; i++)
            {
                Vehicle v = World.Vehicles[i];
                Blip b = v.CurrentBlip;
                Print(string.Format("[{0}] {1} plate {2} at {3} heading {4} persistent {5} marker {6}", i, v.DisplayName, v.NumberPlate, v.Position, v.Heading, v.IsPersistent,
                    b.Exists ? string.Format("{0} {1} flashing {2} route {3}", b.Sprite, b.Color, b.IsFlashing, b.ShowRoute) : "none"));
            }
            foreach (var weapon in Player.Weapons.Given)
            {
                Print(string.Format("weapon: {0} ({1})", weapon.Key, weapon.Value));
            }
            foreach (string text in UI.Texts)
            {
                Print("drawn: " + text);
            }
        }

        private void OpenDebugWindow()
        {
            var shown = new ManualResetEvent(false);
            FORM_THREAD = new Thread(() =>
            {
                var form = new DEBUG_FORM();
                form.Shown += (s, e) =>
                {
                    FORM = form;
                    shown.Set();
                };
                Application.Run(form);
            });
            FORM_THREAD.IsBackground = true;
            FORM_THREAD.SetApartmentState(ApartmentState.STA);
            FORM_THREAD.Start();
            shown.WaitOne();
        }

        // We carry out one typed command; false ends the program.
        public bool Execute(string line)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0)
            {
                return true;
            }
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "quit":
                        // We close the debug window on its own thread and wait for it, so that the exit
                        // does not abort that thread while it is still showing the window.
                        if (FORM != null)
                        {
                            FORM.Invoke(new Action(FORM.Close));
                            FORM_THREAD.Join();
                        }
                        return false;
                    case "help":
                        Print(HELP);
                        return true;
                    case "list":
                        List();
                        return true;
                    case "debug":
                        OpenDebugWindow();
                        return true;
                    case "run":
                        for (int i = w.Length > 1 ? int.Parse(w[1]) : 1; i > 1; i--)
                        {
                            Frame();
                        }
                        break;
                    case "key":
                        var key = (Keys)Enum.Parse(typeof(Keys), w[1], true);
                        if (SCRIPT != null)
                        {
                            Run(() => SCRIPT.RaiseKeyDown(key));
                        }
                        if (SCRIPT != null)
                        {
                            Run(() => SCRIPT.RaiseKeyUp(key));
                        }
                        break;
                    case "spawn":
                        var model = new Model(Function.Call<int>(Hash.GET_HASH_KEY, w[1]));
                        Vehicle spawned = World.CreateVehicle(model, new Vector3(F(w[2]), F(w[3]), F(w[4])), w.Length > 5 ? F(w[5]) : 0f);
                        Print(spawned == null ? "no such model: " + w[1] : string.Format("[{0}] {1}", World.Vehicles.Count - 1, spawned.DisplayName));
                        break;
                    case "set":
                        Set(At(w[1]), w[2], w[3]);
                        break;
                    case "delete":
                        At(w[1]).Delete();
                        break;
                    case "enter":
                        Player.SetIntoVehicle(At(w[1]));
                        break;
                    case "exit":
                        Player.SetIntoVehicle(null);
                        break;
                    case "drive":
                        // The vehicle jumps to the point at once and Speed is left unchanged,
                        // unlike the game, where driving takes many frames with the vehicle
                        // moving.
                        Player.CurrentVehicle.Position = new Vector3(F(w[1]), F(w[2]), F(w[3]));
                        break;
                    case "switch":
                        Ped next = Character(w[1]);
                        // The switch lasts exactly one frame here, and the new character is taken
                        // only after that frame, unlike the game, where a character switch runs
                        // for several seconds.
                        Game.IsPlayerSwitchInProgress = true;
                        Frame();
                        Game.Player.Character = next;
                        Game.IsPlayerSwitchInProgress = false;
                        break;
                    case "mission":
                        Game.MissionFlag = w[1] == "start";
                        break;
                    case "die":
                        // Dying here only takes the ped out of its vehicle and sets IsDead, and
                        // respawn only clears that flag, with no wasted screen or hospital as in
                        // the game.
                        Player.SetIntoVehicle(null);
                        Player.IsDead = true;
                        break;
                    case "respawn":
                        Player.IsDead = false;
                        break;
                    case "arrest":
                        Game.Player.IsBeingArrested = true;
                        break;
                    case "release":
                        Game.Player.IsBeingArrested = false;
                        break;
                    default:
                        Print("unknown command; type help");
                        return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is NullReferenceException)
            {
                Print("bad command: " + e.Message);
                return true;
            }
            // Unlike the game, whose host raises Tick on every rendered frame without waiting for
            // input, a frame passes here only when a command asks for one, so the script sees
            // nothing happen while the host waits at the prompt.
            Frame();
            return true;
        }
    }
}
