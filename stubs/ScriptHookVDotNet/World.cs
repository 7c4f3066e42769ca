// Stand-in for the game's world: a small in-memory list of vehicles, a model table, a clock and the game state.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public struct Model
    {
        public Model(int hash)
        {
            Hash = hash;
        }

        public int Hash { get; }

        public bool IsVehicle { get { return World.MODELS.ContainsKey(Hash); } }
    }

    public static class World
    {
        // We key the model table by the hash of the lower-case name, as GET_HASH_KEY gives it.
        public static readonly Dictionary<int, Tuple<string, VehicleClass>> MODELS = new[]
        {
            Tuple.Create("adder", VehicleClass.Super),
            Tuple.Create("blista", VehicleClass.Compacts),
            Tuple.Create("buzzard", VehicleClass.Helicopters),
            Tuple.Create("duster", VehicleClass.Planes),
        }.ToDictionary(m => Function.Call<int>(Native.Hash.GET_HASH_KEY, m.Item1), m => Tuple.Create(m.Item1.ToUpperInvariant(), m.Item2));

        public static readonly List<Vehicle> Vehicles = new List<Vehicle>();

        private static readonly Stopwatch CLOCK = Stopwatch.StartNew();

        // We start the day at noon and let one game minute pass every real second.
        public static TimeSpan CurrentDayTime
        {
            get { return TimeSpan.FromMinutes((720 + (long)CLOCK.Elapsed.TotalSeconds) % 1440); }
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading)
        {
            if (!MODELS.ContainsKey(model.Hash))
            {
                return null;
            }
            var vehicle = new Vehicle(model, position, heading);
            Vehicles.Add(vehicle);
            return vehicle;
        }

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius)
        {
            return Vehicles.Where(v => v.Position.DistanceTo(position) <= radius).ToArray();
        }

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius, Model model)
        {
            return GetNearbyVehicles(position, radius).Where(v => v.Model.Hash == model.Hash).ToArray();
        }

        // The ground is flat, at height 0.
        public static float GetGroundHeight(Vector3 position)
        {
            return 0f;
        }
    }

    public static class Game
    {
        private static readonly Stopwatch FRAME_TIMER = new Stopwatch();

        public static Player Player { get; set; }
        public static bool MissionFlag { get; set; }
        public static bool IsPlayerSwitchInProgress { get; set; }
        public static float FPS { get; private set; }

        // We measure the frame rate from the time since the previous frame.
        internal static void FrameStarted()
        {
            if (FRAME_TIMER.IsRunning && FRAME_TIMER.Elapsed.TotalSeconds > 0)
            {
                FPS = (float)(1.0 / FRAME_TIMER.Elapsed.TotalSeconds);
            }
            FRAME_TIMER.Restart();
            UI.Texts.Clear();
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 other)
        {
            float dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z;
            return (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", X, Y, Z);
        }
    }
}
