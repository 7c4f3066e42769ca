// Stand-in for the game's entities: vehicles with their markers, the player's ped and the player.
// Every member keeps what it is given; the host sets the state the game would (fire, water, speed, death, arrest).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public class Vehicle
    {
        private static readonly Random PLATES = new Random();
        private readonly Dictionary<VehicleMod, int> MODS = new Dictionary<VehicleMod, int>();
        private readonly HashSet<VehicleToggleMod> TOGGLE_MODS = new HashSet<VehicleToggleMod>();
        private readonly HashSet<VehicleNeonLight> NEONS = new HashSet<VehicleNeonLight>();
        private bool MOD_KIT;

        internal Vehicle(Model model, Vector3 position, float heading)
        {
            Model = model;
            Position = position;
            Heading = heading;
            NumberPlate = new string(Enumerable.Range(0, 8).Select(i => "ABCDEFGHJKLMNPRSTUVWXYZ0123456789"[PLATES.Next(33)]).ToArray());
            CurrentBlip = new Blip();
        }

        public Model Model { get; }
        public VehicleClass ClassType { get { return World.MODELS[Model.Hash].Item2; } }
        public string DisplayName { get { return World.Vehicles.Contains(this) ? World.MODELS[Model.Hash].Item1 : "CARNOTFOUND"; } }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public Color CustomPrimaryColor { get; set; } = Color.FromArgb(255, 0, 0, 0);
        public Color CustomSecondaryColor { get; set; } = Color.FromArgb(255, 0, 0, 0);
        public Color TireSmokeColor { get; set; } = Color.FromArgb(255, 255, 255, 255);
        public Color NeonLightsColor { get; set; } = Color.FromArgb(255, 255, 0, 255);
        public float DirtLevel { get; set; }
        public int Livery { get; set; }
        public float BodyHealth { get; set; } = 1000f;
        public VehicleLockStatus LockStatus { get; set; }
        public string NumberPlate { get; set; }
        public NumberPlateType NumberPlateType { get; set; }
        public VehicleRoofState RoofState { get; set; }
        public VehicleWheelType WheelType { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsStolen { get; set; }
        public bool IsOnFire { get; set; }
        public bool IsMissionEntity { get; set; }
        public bool IsConsideredByPlayer { get; set; }
        public string RadioStation { get; set; }
        public float SubmergedLevel { get; set; }
        public float Speed { get; set; }
        public bool IsStopped { get { return Speed == 0f; } }
        public Blip CurrentBlip { get; }

        public Blip AddBlip()
        {
            CurrentBlip.Add();
            return CurrentBlip;
        }

        public bool IsNeonLightsOn(VehicleNeonLight light)
        {
            return NEONS.Contains(light);
        }

        public void SetNeonLightsOn(VehicleNeonLight light, bool on)
        {
            if (on)
            {
                NEONS.Add(light);
            }
            else
            {
                NEONS.Remove(light);
            }
        }

        // We let mods and toggle mods take effect only once the mod kit is installed, as in the game.
        public void InstallModKit()
        {
            MOD_KIT = true;
        }

        public bool IsToggleModOn(VehicleToggleMod mod)
        {
            return TOGGLE_MODS.Contains(mod);
        }

        public void ToggleMod(VehicleToggleMod mod, bool on)
        {
            if (!MOD_KIT)
            {
                return;
            }
            if (on)
            {
                TOGGLE_MODS.Add(mod);
            }
            else
            {
                TOGGLE_MODS.Remove(mod);
            }
        }

        public int GetMod(VehicleMod mod)
        {
            int index;
            return MODS.TryGetValue(mod, out index) ? index : -1;
        }

        public void SetMod(VehicleMod mod, int index, bool variations)
        {
            // The variations argument is ignored in this stub, unlike the game, where it turns on
            // custom tyres for the wheel mods.
            if (MOD_KIT)
            {
                MODS[mod] = index;
            }
        }

        public void MarkAsNoLongerNeeded()
        {
            // Only the flag is cleared here, and the vehicle stays in World.Vehicles, unlike the
            // game, which may remove a vehicle that is no longer needed once it is out of sight.
            IsPersistent = false;
        }

        public void Delete()
        {
            CurrentBlip.Remove();
            World.Vehicles.Remove(this);
        }

        public void PlaceOnGround()
        {
            // Only the height changes here, to the flat ground at 0, whereas the game also turns
            // the vehicle so that it rests on its wheels.
            Position = new Vector3(Position.X, Position.Y, World.GetGroundHeight(Position));
        }
    }

    // We keep one marker object a vehicle: while it is not on the map, Remove and the setters do nothing.
    public class Blip
    {
        private BlipSprite SPRITE;
        private BlipColor COLOR;
        private bool FLASHING;
        private bool ROUTE;

        public bool Exists { get; private set; }
        public BlipSprite Sprite { get { return SPRITE; } set { if (Exists) SPRITE = value; } }
        public BlipColor Color { get { return COLOR; } set { if (Exists) COLOR = value; } }
        public bool IsFlashing { get { return FLASHING; } set { if (Exists) FLASHING = value; } }
        public bool ShowRoute { get { return ROUTE; } set { if (Exists) ROUTE = value; } }

        internal void Add()
        {
            Exists = true;
            SPRITE = BlipSprite.Standard;
            COLOR = BlipColor.White;
            FLASHING = false;
            ROUTE = false;
        }

        public void Remove()
        {
            Exists = false;
        }
    }

    public class Ped
    {
        public Ped(PedHash model)
        {
            Model = new Model(unchecked((int)model));
            Weapons = new WeaponCollection();
        }

        public Model Model { get; }
        public Vehicle CurrentVehicle { get; private set; }
        public Vehicle LastVehicle { get; private set; }
        public bool IsDead { get; set; }
        public bool IsAlive { get { return !IsDead; } }
        public WeaponCollection Weapons { get; }

        public bool IsInFlyingVehicle
        {
            get { return CurrentVehicle != null && (CurrentVehicle.ClassType == VehicleClass.Helicopters || CurrentVehicle.ClassType == VehicleClass.Planes); }
        }

        public bool IsInVehicle()
        {
            return CurrentVehicle != null;
        }

        public bool IsInVehicle(Vehicle vehicle)
        {
            return CurrentVehicle != null && CurrentVehicle == vehicle;
        }

        // We seat the ped in a vehicle, or take it out with null; the vehicle left stays its last one.
        public void SetIntoVehicle(Vehicle vehicle)
        {
            CurrentVehicle = vehicle;
            if (vehicle != null)
            {
                LastVehicle = vehicle;
            }
        }
    }

    public class WeaponCollection
    {
        public readonly Dictionary<WeaponHash, int> Given = new Dictionary<WeaponHash, int>();

        public void Give(WeaponHash weapon, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            int held;
            Given.TryGetValue(weapon, out held);
            // equipNow and isAmmoLoaded are ignored in this stub, and ammo adds up with no cap,
            // unlike the game, which puts the weapon in hand when equipNow is set and limits ammo
            // to each weapon's maximum.
            Given[weapon] = held + ammo;
        }
    }

    public class Player
    {
        public Player(Ped character)
        {
            Character = character;
        }

        public Ped Character { get; set; }
        public bool IsBeingArrested { get; set; }
    }
}
