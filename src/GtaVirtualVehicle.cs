/*
 * Holds a snapshot of one vehicle as plain values: position and heading as floats, and colours,
 * plate, lock state and similar settings mostly as strings. Three lists record which neon sides
 * are lit, which toggle mods are on and one entry per mod. The class is marked Serializable so a
 * snapshot can outlive the game object it came from. The constructor creates all three lists
 * empty, so callers can add to them straight away without a null check.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;


namespace VehiclesKeeperV
{
    [Serializable]
    public class GtaVirtualVehicle
    {           
        /// <summary>
        /// Each entry is text of the form "ModName=value", one per mod, as built by the extension
        /// methods.
        /// </summary>
        private List<string> registeredModsValues;
        private List<VehicleToggleMod> toggleMods;
        private List<VehicleNeonLight> neonLightsPos;

        public GtaVirtualVehicle()
        {
            registeredModsValues = new List<string>();
            toggleMods = new List<VehicleToggleMod>();
            neonLightsPos = new List<VehicleNeonLight>();
        }

        /// <summary>
        /// A time-based number, a value the caller passes in, or zero when only the comparison
        /// fields are filled.
        /// </summary>
        public long ID { get; set; }
        public string VehicleType { get; set; }
        public string VehicleName { get; set; }
        /// <summary>
        /// The game's model hash, kept as a number so the vehicle's model can be identified without
        /// its display name.
        /// </summary>
        public int ModelHash { get; set; }
        public float PositionX { get; set; }
        public float PositionY { get; set; }
        public float PositionZ { get; set; }
        public float Heading { get; set; }
        public string PrimaryColor { get; set; }
        public string SecondaryColor { get; set; }
        public string CustomPrimaryColor { get; set; }
        public string CustomSecondaryColor { get; set; }
        public float BodyHealth { get; set; }
        public float DirtLevel { get; set; }
        public int Livery { get; set; }
        public string LockStatus { get; set; }
        public string NumberPlate { get; set; }
        public string NumberPlateType { get; set; }
        public string PearlescentColor { get; set; }
        public string RimColor { get; set; }
        public string RoofState { get; set; }
        public string TireSmokeColor { get; set; }
        public string WheelType { get; set; }
        public string WindowTint { get; set; }
        public string NeonLightsColor { get; set; }
        /// <summary>
        /// The setter stores the caller's list itself rather than a copy, so later changes to that
        /// list show up here.
        /// </summary>
        public List<VehicleNeonLight> NeonLightsPos
        {
            get
            {
                return neonLightsPos;
            }
            set
            {
                neonLightsPos = value;
            }
        }
        public List<string> RegisteredModsValues
        {
            get
            {
                return registeredModsValues;
            }
            set
            {
                registeredModsValues = value;
            }
        }
        public List<VehicleToggleMod> ToggleMods
        {
            get
            {
                return toggleMods;
            }
            set
            {
                toggleMods = value;
            }
        }
    }
}
