// Stand-in for the game's enums: the members the script names, and a few others so that values vary.
namespace GTA
{
    // Each value is the hash of the member's lower-case name (GET_HASH_KEY).
    public enum PedHash : uint
    {
        Michael = 0x55932F38,
        Franklin = 0x44C24694,
        Trevor = 0x2737D5AC,
    }

    public enum WeaponHash : uint
    {
        Pistol = 0x1B06D571,
        Parachute = 0xFBAB5776,
    }

    public enum VehicleClass
    {
        /// <summary>
        /// The game's enum has more classes between these, such as Coupes after SUVs, so every
        /// member after SUVs has a different number here; only the names match.
        /// </summary>
        Compacts, Sedans, SUVs, Sports, Super, Motorcycles, Boats, Helicopters, Planes,
    }

    public enum VehicleColor
    {
        MetallicBlack, MetallicSilver, MetallicRed, MetallicBlue, MetallicGreen, MetallicWhite, MatteBlack, MatteYellow, Chrome, PureGold,
    }

    public enum VehicleLockStatus
    {
        None, Unlocked, Locked, CannotBeTriedToEnter,
    }

    public enum NumberPlateType
    {
        BlueOnWhite1, YellowOnBlack, YellowOnBlue, BlueOnWhite2, NorthYankton,
    }

    public enum VehicleRoofState
    {
        Closed, Opening, Opened, Closing,
    }

    public enum VehicleWheelType
    {
        Sport, Muscle, Lowrider, SUV, Offroad, Tuner, HighEnd,
    }

    public enum VehicleWindowTint
    {
        None, PureBlack, DarkSmoke, LightSmoke, Stock, Limo, Green,
    }

    public enum VehicleNeonLight
    {
        Left, Right, Front, Back,
    }

    public enum VehicleToggleMod
    {
        Turbo, TireSmoke, XenonHeadlights,
    }

    public enum VehicleMod
    {
        Spoilers, FrontBumper, RearBumper, Exhaust, Grille, Hood, Roof, Engine, Brakes, Transmission, Horns, Suspension, Armor,
    }

    public enum BlipSprite
    {
        Standard, PersonalVehicleCar, Helicopter, Plane,
    }

    public enum BlipColor
    {
        White, Red, Green, Blue, Yellow,
    }

    public enum Font
    {
        ChaletLondon, HouseScript, Monospace, ChaletComprimeCologne, Pricedown,
    }
}
