/*
 * Keeps a set of saved vehicles for each player character and rebuilds them in the world. A key
 * press snapshots the current vehicle into a GtaVirtualVehicle record, stores it by ID in
 * PLAYER_PED_ACTIVE_VEHICLES and PLAYER_PED_VIRTUAL_VEHICLES, and writes it as one XML file in
 * that character's folder. The constructor loads every character folder into SCRIPT_HEART. Each
 * tick detects a character change, deletes the previous character's live vehicles, points the
 * record list at the new character's list in SCRIPT_HEART, and respawns one record per tick. The
 * same tick loop also draws stats, toggles blips, refreshes a record when the player leaves a
 * saved vehicle, drops vehicles that burn or sink along with their file, rebuilds after missions,
 * deletes nearby duplicates and puts helicopters back in place.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Timers;
using System.Xml.Serialization;
using System.Windows.Forms;
using GTA;
using System.IO;
using System.Linq;
using GTA.Native;
using GTA.Math;

namespace VehiclesKeeperV
{
    /// <summary>
    /// All work runs from the Tick and KeyUp handlers wired in the constructor. Tick also calls the
    /// KeyUp handler directly with a synthetic SAVED_VEHICLES_BLIP_KEY event; each such call flips
    /// whether blips are shown.
    /// </summary>
    public class Vks_Script : Script
    {

        /// <summary>
        /// Reassigned from Game.Player.Character on every non-mission tick. During a mission it
        /// keeps the last value seen outside one.
        /// </summary>
        private Ped PLAYER_PED;

        /// <summary>
        /// The PedHash enum name of the current character's model. It is the key into SCRIPT_HEART
        /// and FIRST_TIME_LOADING and the name of the character's save subfolder.
        /// </summary>
        private string PLAYER_PED_NAME;

        /// <summary>
        /// Holds the same list object as SCRIPT_HEART[PLAYER_PED_NAME], so adds and removes here
        /// change that dictionary's list directly.
        /// </summary>
        private List<GtaVirtualVehicle> PLAYER_PED_VIRTUAL_VEHICLES;
        /// <summary>
        /// Maps a record ID to the live game vehicle spawned or saved for the current character. It
        /// is cleared when the character changes.
        /// </summary>
        private Dictionary<long, Vehicle> PLAYER_PED_ACTIVE_VEHICLES;

        /// <summary>
        /// Subfolder name plus a backslash, relative to CARS_DIRECTORY. It stays null until the
        /// first character is detected on a tick.
        /// </summary>
        private string PLAYER_SAVE_FILES_DIR;

        /// <summary>
        /// ID of the tracked vehicle the player was last inside. 0 means none; RetrieveID also
        /// returns 0 for an untracked vehicle.
        /// </summary>
        private long LAST_SAVED_VEHICLE_USED_ID;

        /// <summary>
        /// Character folder name mapped to that character's records. Filled from disk in the
        /// constructor and extended when a new character appears.
        /// </summary>
        private Dictionary<string, List<GtaVirtualVehicle>> SCRIPT_HEART = new Dictionary<string, List<GtaVirtualVehicle>>();

        /// <summary>
        /// Set when a new character is seen; the next block of the same tick consumes it.
        /// </summary>
        private bool SWITCH_COMPLETED;
        /// <summary>
        /// True while records are respawned one per tick. While set, the duplicate scan and the
        /// helicopter check are skipped.
        /// </summary>
        private bool RELOADING;

        private ScriptSettings SCRIPT_SETTINGS;

        /// <summary>
        /// The current directory plus the ini's SavesDir value. File and folder names are appended
        /// by plain string concatenation, with no separator added.
        /// </summary>
        private string CARS_DIRECTORY;

        /// <summary>
        /// Tick counter that makes the cached stat strings refresh once every 7 ticks.
        /// </summary>
        private int FPS_INTERVAL;

        /// <summary>
        /// These cached strings are drawn on every tick but recomputed only every 7th tick. They
        /// are null until the first refresh, and FLYING_ALTITUDE keeps its last value after leaving
        /// an aircraft.
        /// </summary>
        private string FPS_STRING;
        private string TIME_STRING;
        private string FLYING_ALTITUDE;

        // Option settings
        private bool DISPLAY_STATS = true;
        // Options settings

        bool PARACHUTE_GIVEN;
        /// <summary>
        /// Whether saved-vehicle blips are currently shown. Every KeyUp with
        /// SAVED_VEHICLES_BLIP_KEY flips it, whether the event is real or synthetic.
        /// </summary>
        bool LOCATED_SAVED;

        /// <summary>
        /// A BlipColor member name, parsed with Enum.Parse each time a blip is drawn.
        /// </summary>
        private string PLAYER_BLIP_COLOR;

        /// <summary>
        /// The character seen on the previous non-mission tick, compared by reference to detect a
        /// switch.
        /// </summary>
        private Ped ACTIVE_PLAYER_WITNESS;

        /// <summary>
        /// Position in PLAYER_PED_VIRTUAL_VEHICLES of the next record to respawn.
        /// </summary>
        private int RELOAD_INDEX;

        /// <summary>
        /// True while the player sits in a tracked vehicle, so that leaving it can be detected on a
        /// later tick.
        /// </summary>
        private bool IN_SAVED_CAR;

        /// <summary>
        /// Limits the "entered" notification to once per stay in a saved vehicle.
        /// </summary>
        private bool NOTIFIED;

        /// <summary>
        /// Separator for the "ModName=Value" entries in RegisteredModsValues.
        /// </summary>
        private char[] SPLIT_CHARS;

        /// <summary>
        /// Set on every mission tick. The first non-mission tick after it runs the post-mission
        /// rebuild.
        /// </summary>
        private bool WAS_IN_MISSION;

        private Keys SAVE_VEHICLE_KEY;

        private Keys SAVED_VEHICLES_BLIP_KEY;

        /// <summary>
        /// Suppresses the stats event while a character's vehicles load for the first time.
        /// </summary>
        bool DISABLE_EVENT_FIRING;

        /// <summary>
        /// Armed when a mission ends. On the next mission tick it hides shown blips and is cleared.
        /// </summary>
        bool MISSION_ENDED;

        /// <summary>
        /// Set while on foot. The first tick back inside a saved vehicle redraws the blips and
        /// clears it.
        /// </summary>
        bool UPDATE_BLIPS;

        /// <summary>
        /// Latches a death until the player is alive again, and an arrest until the arrest state
        /// ends.
        /// </summary>
        bool PLAYER_KILLED;
        bool PLAYER_ARRESTED;

        /// <summary>
        /// True per character until its list has been respawned once; while true, the loading
        /// subtitle is shown.
        /// </summary>
        Dictionary<string, bool> FIRST_TIME_LOADING;
        /// <summary>
        /// Index into the tracked vehicles for the duplicate scan, which checks one vehicle per
        /// tick. It is reset to 0 when the dictionary is cleared or a burned or sunk vehicle is
        /// removed.
        /// </summary>
        int DOUBLE_CHECK_INDEX;
        string MISSION_PROMPT;
        /// <summary>
        /// Makes the last used vehicle's blip flash after death, arrest or a mission end. It is
        /// cleared once the player is back in a saved vehicle.
        /// </summary>
        bool FLASH_BLIP;

        private Keys DISPLAY_INFOS_KEY;

        /// <summary>
        /// Writes the whole list as one XML document at CARS_DIRECTORY plus the given name.
        /// FileMode.Create truncates any existing file.
        /// </summary>
        private void XmlSerialize(List<GtaVirtualVehicle> Vlist, string XmlSaveFile)
        {
            using (FileStream fs = new FileStream(CARS_DIRECTORY + XmlSaveFile, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xs = new XmlSerializer(typeof(List<GtaVirtualVehicle>));
                xs.Serialize(fs, Vlist);
            }
        }

        /// <summary>
        /// Writes one record to "{ID}-{VehicleName}.xml" in the given subfolder. For example, ID 42
        /// and name ADDER under "FRANKLIN\" give "FRANKLIN\42-ADDER.xml". Saving the same ID and
        /// name again overwrites that file, and deletion later finds the file by its ID prefix.
        /// </summary>
        private void XmlSerializeOne(GtaVirtualVehicle gvv, string xmlSaveFilesPath)
        {
            using (FileStream fs = new FileStream(CARS_DIRECTORY + xmlSaveFilesPath + string.Format("{0}-{1}.xml", gvv.ID, gvv.VehicleName), FileMode.Create, FileAccess.Write))
            {
                XmlSerializer xs = new XmlSerializer(typeof(GtaVirtualVehicle));
                xs.Serialize(fs, gvv);
            }
        }

        /// <summary>
        /// Deserializes every file in the folder as one GtaVirtualVehicle, in the order
        /// Directory.GetFiles returns them, which the framework does not guarantee. A file that is
        /// not such XML makes XmlSerializer throw InvalidOperationException, which ends the whole
        /// load.
        /// </summary>
        private List<GtaVirtualVehicle> XmlDeserialize(string xmlSaveFilesPath)
        {
            List<GtaVirtualVehicle> GVV_CONTAINER = new List<GtaVirtualVehicle>();
            string[] allFilesInDir = Directory.GetFiles(xmlSaveFilesPath);
            foreach (string filePath in allFilesInDir)
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(GtaVirtualVehicle));
                    GVV_CONTAINER.Add((GtaVirtualVehicle)xs.Deserialize(fs));
                }
            }
            return GVV_CONTAINER;
        }

        /// <summary>
        /// Saves a vehicle only if that exact Vehicle object is not already tracked. Making it
        /// persistent keeps the game from despawning it. The ID comes from the record
        /// VehicleExtensions builds, and Dictionary.Add throws if that ID is already a key.
        /// </summary>
        private void SaveCurrentVehicle(Vehicle ToSaveVh)
        {
            if (!PLAYER_PED_ACTIVE_VEHICLES.ContainsValue(ToSaveVh))
            {
                ToSaveVh.IsPersistent = true;
                ToSaveVh.IsStolen = false;

                // The record is built after the persistence and stolen flags are set, so the
                // snapshot reflects them.
                GtaVirtualVehicle GTAV_VH = VehicleExtensions.ToGtaVirtualVehicle(ToSaveVh);

                // We add current saved vehicle to virtual and active vehicles
                PLAYER_PED_ACTIVE_VEHICLES.Add(GTAV_VH.ID, ToSaveVh);
                PLAYER_PED_VIRTUAL_VEHICLES.Add(GTAV_VH);

                // We serialize the saved vehicle
                XmlSerializeOne(GTAV_VH, PLAYER_SAVE_FILES_DIR);

                UI.Notify("VEHICLE SAVED");
            }
            else
            {
                UI.Notify("VEHICLE ALREADY SAVED...");
            }
        }

        /// <summary>
        /// Respawns one record and starts tracking it. Any vehicle of the same model within 1.5 m
        /// of the saved spot is deleted first, so a repeated load does not stack copies. A fresh
        /// vehicle is then created and every stored property is applied.
        /// </summary>
        private void ReloadEachVehicle(GtaVirtualVehicle gvv)
        {
            // destroy the spawned vehicle if it exists
            Vehicle[] searched_vehicles = World.GetNearbyVehicles(new Vector3(gvv.PositionX, gvv.PositionY, gvv.PositionZ), 1.5f);
            if (searched_vehicles != null)
            {
                foreach (Vehicle oneVeh in searched_vehicles)
                {
                    if (oneVeh.Model.Hash == gvv.ModelHash)
                    {
                        // remove it
                        oneVeh.IsPersistent = false;
                        // Marking the vehicle as a mission entity gives the script ownership, so
                        // Delete also applies to vehicles it did not create.
                        Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, oneVeh, true, true);
                        oneVeh.Delete();
                    }
                }
            }

            // CreateVehicle can return null while the model is not ready. The loop retries in the
            // same tick until it succeeds. A model the game has no vehicle for, such as one from a
            // removed add-on, is skipped; its record and file stay.
            Vehicle RE_CREATED_VEH = World.CreateVehicle(new Model(gvv.ModelHash), new Vector3(gvv.PositionX, gvv.PositionY, gvv.PositionZ), gvv.Heading);
            while (RE_CREATED_VEH == null && new Model(gvv.ModelHash).IsVehicle)
            {
                RE_CREATED_VEH = World.CreateVehicle(new Model(gvv.ModelHash), new Vector3(gvv.PositionX, gvv.PositionY, gvv.PositionZ), gvv.Heading);
            }
            if (RE_CREATED_VEH == null)
            {
                return;
            }

            // Stored enum values are member names. A name the enum lacks makes Enum.Parse throw
            // ArgumentException, which ends this call with the vehicle already spawned and not
            // tracked.
            RE_CREATED_VEH.PrimaryColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.PrimaryColor);
            RE_CREATED_VEH.SecondaryColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.SecondaryColor);
            // FormatColor parses the same string three times, once per channel. The alpha channel
            // is dropped, so FromArgb with three values gives an opaque color.
            RE_CREATED_VEH.CustomPrimaryColor = Color.FromArgb(FormatColor(gvv.CustomPrimaryColor)[0], FormatColor(gvv.CustomPrimaryColor)[1], FormatColor(gvv.CustomPrimaryColor)[2]);
            RE_CREATED_VEH.CustomSecondaryColor = Color.FromArgb(FormatColor(gvv.CustomSecondaryColor)[0], FormatColor(gvv.CustomSecondaryColor)[1], FormatColor(gvv.CustomSecondaryColor)[2]);
            RE_CREATED_VEH.DirtLevel = gvv.DirtLevel;
            RE_CREATED_VEH.Livery = gvv.Livery;
            RE_CREATED_VEH.BodyHealth = gvv.BodyHealth;
            RE_CREATED_VEH.LockStatus = VehicleLockStatus.Unlocked;
            RE_CREATED_VEH.NumberPlate = gvv.NumberPlate;
            RE_CREATED_VEH.NumberPlateType = (NumberPlateType)Enum.Parse(typeof(NumberPlateType), gvv.NumberPlateType);
            RE_CREATED_VEH.PearlescentColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.PearlescentColor);
            RE_CREATED_VEH.RimColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.RimColor);
            RE_CREATED_VEH.RoofState = (VehicleRoofState)Enum.Parse(typeof(VehicleRoofState), gvv.RoofState);
            RE_CREATED_VEH.TireSmokeColor = Color.FromArgb(FormatColor(gvv.TireSmokeColor)[0], FormatColor(gvv.TireSmokeColor)[1], FormatColor(gvv.TireSmokeColor)[2]);
            RE_CREATED_VEH.WheelType = (VehicleWheelType)Enum.Parse(typeof(VehicleWheelType), gvv.WheelType);
            RE_CREATED_VEH.WindowTint = (VehicleWindowTint)Enum.Parse(typeof(VehicleWindowTint), gvv.WindowTint);

            // Neon is applied only when a color string is stored. Then every stored position is
            // switched on.
            if (!string.IsNullOrEmpty(gvv.NeonLightsColor))
            {
                RE_CREATED_VEH.NeonLightsColor = Color.FromArgb(FormatColor(gvv.NeonLightsColor)[0], FormatColor(gvv.NeonLightsColor)[1], FormatColor(gvv.NeonLightsColor)[2]);

                if (gvv.NeonLightsPos.Count != 0)
                {
                    foreach (var NEONPOINT in gvv.NeonLightsPos)
                    {
                        RE_CREATED_VEH.SetNeonLightsOn(NEONPOINT, true);
                    }
                }
            }

            if (gvv.ToggleMods != null)
            {
                if (gvv.ToggleMods.Count != 0)
                {
                    foreach (VehicleToggleMod toggleMod in gvv.ToggleMods)
                    {
                        // InstallModKit runs before every toggle mod and every SetMod call, not
                        // just once per vehicle.
                        RE_CREATED_VEH.InstallModKit();
                        RE_CREATED_VEH.ToggleMod(toggleMod, true);
                    }
                }
            }

            // We switch the radio off
            Function.Call(Hash.SET_VEH_RADIO_STATION, RE_CREATED_VEH, "OFF");

            // Each entry has the form "Name=Value". For example, "Engine=3" splits into "Engine"
            // and "3" and becomes SetMod(VehicleMod.Engine, 3, true).
            for (int i = 0; i < gvv.RegisteredModsValues.Count; i++)
            {
                RE_CREATED_VEH.InstallModKit();
                RE_CREATED_VEH.SetMod((VehicleMod)Enum.Parse(typeof(VehicleMod), gvv.RegisteredModsValues[i].Split(SPLIT_CHARS)[0]), Int32.Parse(gvv.RegisteredModsValues[i].Split(SPLIT_CHARS)[1]), true);
            }

            RE_CREATED_VEH.IsPersistent = true;
            // The vehicle is made persistent again after the property changes and flagged as
            // considered by the player.
            Function.Call(Hash.SET_VEHICLE_IS_CONSIDERED_BY_PLAYER, RE_CREATED_VEH, true);

            // After a character switch the dictionary is empty, so every respawned record is
            // added. If the ID is already present, the existing entry stays and the new vehicle is
            // not recorded.
            if (!PLAYER_PED_ACTIVE_VEHICLES.ContainsKey(gvv.ID))
            {
                PLAYER_PED_ACTIVE_VEHICLES.Add(gvv.ID, RE_CREATED_VEH);
            }
        }

        /// <summary>
        /// Same rebuild as ReloadEachVehicle, but it deletes same-model vehicles within 5 m and
        /// returns the new vehicle instead of adding it. The caller puts it back under the old ID.
        /// </summary>
        public Vehicle ReloadVehicleAfterMission(GtaVirtualVehicle gvv)
        {
            // destroy the spawned vehicle if it exists
            Vehicle[] searched_vehicles = World.GetNearbyVehicles(new Vector3(gvv.PositionX, gvv.PositionY, gvv.PositionZ), 5.0F);
            if (searched_vehicles != null)
            {
                if (searched_vehicles.Length != 0)
                {
                    foreach (Vehicle oneVeh in searched_vehicles)
                    {
                        if (oneVeh.Model.Hash == gvv.ModelHash)
                        {
                            // remove it
                            oneVeh.IsPersistent = false;
                            Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, oneVeh, true, true);
                            oneVeh.Delete();
                        }
                    }
                }
            }

            Vehicle RE_CREATED_VEH = null;

            // Unlike ReloadEachVehicle, this loop has no IsVehicle test; it calls CreateVehicle
            // until a vehicle comes back.
            while (RE_CREATED_VEH == null)
            {
                RE_CREATED_VEH = World.CreateVehicle(new Model(gvv.ModelHash), new Vector3(gvv.PositionX, gvv.PositionY, gvv.PositionZ), gvv.Heading);
            }

            RE_CREATED_VEH.PrimaryColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.PrimaryColor);
            RE_CREATED_VEH.SecondaryColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.SecondaryColor);
            RE_CREATED_VEH.CustomPrimaryColor = Color.FromArgb(FormatColor(gvv.CustomPrimaryColor)[0], FormatColor(gvv.CustomPrimaryColor)[1], FormatColor(gvv.CustomPrimaryColor)[2]);
            RE_CREATED_VEH.CustomSecondaryColor = Color.FromArgb(FormatColor(gvv.CustomSecondaryColor)[0], FormatColor(gvv.CustomSecondaryColor)[1], FormatColor(gvv.CustomSecondaryColor)[2]);
            RE_CREATED_VEH.DirtLevel = gvv.DirtLevel;
            RE_CREATED_VEH.Livery = gvv.Livery;
            RE_CREATED_VEH.BodyHealth = gvv.BodyHealth;
            RE_CREATED_VEH.LockStatus = VehicleLockStatus.Unlocked;
            RE_CREATED_VEH.NumberPlate = gvv.NumberPlate;
            RE_CREATED_VEH.NumberPlateType = (NumberPlateType)Enum.Parse(typeof(NumberPlateType), gvv.NumberPlateType);
            RE_CREATED_VEH.PearlescentColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.PearlescentColor);
            RE_CREATED_VEH.RimColor = (VehicleColor)Enum.Parse(typeof(VehicleColor), gvv.RimColor);
            RE_CREATED_VEH.RoofState = (VehicleRoofState)Enum.Parse(typeof(VehicleRoofState), gvv.RoofState);
            RE_CREATED_VEH.TireSmokeColor = Color.FromArgb(FormatColor(gvv.TireSmokeColor)[0], FormatColor(gvv.TireSmokeColor)[1], FormatColor(gvv.TireSmokeColor)[2]);
            RE_CREATED_VEH.WheelType = (VehicleWheelType)Enum.Parse(typeof(VehicleWheelType), gvv.WheelType);
            RE_CREATED_VEH.WindowTint = (VehicleWindowTint)Enum.Parse(typeof(VehicleWindowTint), gvv.WindowTint);

            if (!string.IsNullOrEmpty(gvv.NeonLightsColor))
            {
                RE_CREATED_VEH.NeonLightsColor = Color.FromArgb(FormatColor(gvv.NeonLightsColor)[0], FormatColor(gvv.NeonLightsColor)[1], FormatColor(gvv.NeonLightsColor)[2]);

                if (gvv.NeonLightsPos.Count != 0)
                {
                    foreach (var NEONPOINT in gvv.NeonLightsPos)
                    {
                        RE_CREATED_VEH.SetNeonLightsOn(NEONPOINT, true);
                    }
                }
            }

            if (gvv.ToggleMods != null)
            {
                if (gvv.ToggleMods.Count != 0)
                {
                    foreach (VehicleToggleMod toggleMod in gvv.ToggleMods)
                    {
                        RE_CREATED_VEH.InstallModKit();
                        RE_CREATED_VEH.ToggleMod(toggleMod, true);
                    }
                }
            }

            // We switch the radio off
            Function.Call(Hash.SET_VEH_RADIO_STATION, RE_CREATED_VEH, "OFF");

            for (int i = 0; i < gvv.RegisteredModsValues.Count; i++)
            {
                RE_CREATED_VEH.InstallModKit();
                RE_CREATED_VEH.SetMod((VehicleMod)Enum.Parse(typeof(VehicleMod), gvv.RegisteredModsValues[i].Split(SPLIT_CHARS)[0]), Int32.Parse(gvv.RegisteredModsValues[i].Split(SPLIT_CHARS)[1]), true);
            }

            RE_CREATED_VEH.IsPersistent = true;
            Function.Call(Hash.SET_VEHICLE_IS_CONSIDERED_BY_PLAYER, RE_CREATED_VEH, true);
            return RE_CREATED_VEH;
        }
        #region DISPLAY EVENT HANDLERS
        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        protected virtual void OnFpsDataChanged(EventArgs e)
        {
            var handler = MonitoredDataChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Its only subscriber in this class is FpsDataChanged, added in the constructor.
        /// </summary>
        public event EventHandler MonitoredDataChanged;

        /// <summary>
        /// Text drawn with UIText lasts one frame, so Tick raises this event every tick while stats
        /// are on, no mission is running and event firing is not disabled.
        /// </summary>
        private void FpsDataChanged(object sender, EventArgs e)
        {
            if (!Game.MissionFlag)
            {
                new UIText("FPS : ", new Point(20, 10), 0.3F, Color.White, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();
                new UIText(FPS_STRING, new Point(45, 7), 0.4F, Color.LimeGreen, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();

                if (PLAYER_PED.IsInFlyingVehicle)
                {
                    // The parachute is given once per flight and re-armed when the player is not
                    // in a flying vehicle. Because this runs only while stats are shown, hiding
                    // stats also stops the parachute from being given.
                    if (!PARACHUTE_GIVEN)
                    {
                        PLAYER_PED.Weapons.Give((WeaponHash)Function.Call<int>(Hash.GET_HASH_KEY, "gadget_parachute"), 10, true, true);
                        PARACHUTE_GIVEN = true;
                    }

                    new UIText("Altitude : ", new Point(60, 80), 0.35F, Color.White, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();
                    new UIText(FLYING_ALTITUDE, new Point(120, 80), 0.35F, Color.Green, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();
                }
                else
                {
                    PARACHUTE_GIVEN = false;
                }
                // The character name is the PedHash member name of the current model, the same
                // value used as the save folder name.
                new UIText(Enum.GetName(typeof(PedHash), (uint)Game.Player.Character.Model.Hash), new Point(30, 26), 0.4F, Color.Red, GTA.Font.HouseScript, true, false, true).Draw();
                new UIText("Number of Vehicles  : ", new Point(30, 43), 0.2F, Color.White, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();
                // The count shows vehicles spawned and tracked for this character, not the number
                // of saved records.
                new UIText(string.Format("{0}", PLAYER_PED_ACTIVE_VEHICLES.Count), new Point(60, 40), 0.3F, Color.White, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();
                new UIText(TIME_STRING, new Point(40, 60), 0.3F, Color.DodgerBlue, GTA.Font.ChaletComprimeCologne, true, false, true).Draw();
                if (PLAYER_PED.IsInVehicle())
                {
                    Vehicle veh_posessed = PLAYER_PED.CurrentVehicle;

                    // The vehicle name is drawn only while the player sits in a tracked vehicle.
                    if (PLAYER_PED_ACTIVE_VEHICLES.ContainsValue(veh_posessed))
                    {
                        new UIText(string.Format("Name: {0}", veh_posessed.DisplayName), new Point(40, 100), 0.2F, Color.Wheat, GTA.Font.ChaletLondon, true, false, true).Draw();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Finds the ID of the exited vehicle by reference, replaces its record with a fresh
        /// snapshot under the same ID, and rewrites its file. A vehicle that is not tracked leaves
        /// everything unchanged.
        /// </summary>
        private void UpdateExitedSavedCarPosition(Vehicle ToSaveVh)
        {
            foreach (KeyValuePair<long, Vehicle> kv in PLAYER_PED_ACTIVE_VEHICLES)
            {
                if (ToSaveVh == kv.Value)
                {
                    foreach (GtaVirtualVehicle gvv in PLAYER_PED_VIRTUAL_VEHICLES)
                    {
                        if(gvv.ID == kv.Key)
                        {
                            // Removing from the list inside its own foreach is safe here only
                            // because the method returns before the enumerator moves on.
                            PLAYER_PED_VIRTUAL_VEHICLES.Remove(gvv);
                            GtaVirtualVehicle GTAV_VH = VehicleExtensions.ToGtaVirtualVehicle(ToSaveVh, kv.Key);
                            PLAYER_PED_VIRTUAL_VEHICLES.Add(GTAV_VH);

                            // We serialize the saved vehicle
                            XmlSerializeOne(GTAV_VH, PLAYER_SAVE_FILES_DIR);

                            UI.Notify("VEHICLE UPDATED");

                            return;
                        }
                    }
                    return;
                }
            }

        }

        /// <summary>
        /// Returns the key whose value is this exact Vehicle, or 0 when none matches. If one
        /// vehicle were stored under two keys, the last in enumeration order would win.
        /// </summary>
        private long RetrieveID(Vehicle VH)
        {
            long ID = 0;
            foreach(long KEY in PLAYER_PED_ACTIVE_VEHICLES.Where(p=> p.Value == VH).Select(p => p.Key))
            {
                ID = KEY;
            }
            return ID;
        }

        /// <summary>
        /// Returns the last record with this ID, or null when none matches. Passing null to
        /// List.Remove then removes nothing and returns false.
        /// </summary>
        private GtaVirtualVehicle GetGtaVirtualVehicleWithID(long ID, List<GtaVirtualVehicle> SourceCollection)
        {
            GtaVirtualVehicle returnGtaVirtualVehicle = null;

            foreach(GtaVirtualVehicle GTAV_VH in SourceCollection.Where(p=>p.ID == ID))
            {
                returnGtaVirtualVehicle = GTAV_VH;
            }

            return returnGtaVirtualVehicle;
        }

        // Helper functions
        private int[] FormatColor(string colorString)
        {
            // Expects four comma-separated parts after dropping the first two characters and the
            // last one; the second to fourth parts hold name=number. For example, "Color [A=255,
            // R=10, G=20, B=30]" becomes "lor [A=255, R=10, G=20, B=30", splits into four parts,
            // and yields 10, 20, 30. A string without that shape throws.
            string STR_1 = colorString.Remove(0, 2);
            string[] STR_SPLTS = STR_1.Remove(STR_1.Length - 1, 1).Split(',');
            return new int[] { Int32.Parse(STR_SPLTS[1].Split('=')[1]), Int32.Parse(STR_SPLTS[2].Split('=')[1]), Int32.Parse(STR_SPLTS[3].Split('=')[1]) };
        }
        // Helper functions

        public Vks_Script()
        {
            // The constructor reads the settings, makes sure the save root exists, loads every
            // character subfolder, and then hooks the handlers. It spawns nothing; spawning waits
            // for the first tick.
            SCRIPT_HEART = new Dictionary<string, List<GtaVirtualVehicle>>();
            // The ini path is relative to the process's current directory.
            SCRIPT_SETTINGS = ScriptSettings.Load(Environment.CurrentDirectory + @"\scripts\VehiclesKeeperV\VehiclesKeeperV.ini");
            PARACHUTE_GIVEN = false;
            FLYING_ALTITUDE = null;
            TIME_STRING = null;
            LOCATED_SAVED = false;
            FPS_STRING = null;
            FPS_INTERVAL = 0;
            PLAYER_BLIP_COLOR = "Yellow";
            ACTIVE_PLAYER_WITNESS = null;
            RELOAD_INDEX = 0;
            // Every later save path begins with this value.
            CARS_DIRECTORY = Environment.CurrentDirectory + SCRIPT_SETTINGS.GetValue("PATHS", "SavesDir");
            IN_SAVED_CAR = false;
            NOTIFIED = false;
            WAS_IN_MISSION = false;
            // Used for splitting "Name=Value" mod entries when vehicles are rebuilt.
            SPLIT_CHARS = new char[] { '=' };
            DISABLE_EVENT_FIRING = false;
            RELOADING = false;
            MISSION_ENDED = false;
            UPDATE_BLIPS = false;
            PLAYER_KILLED = false;
            PLAYER_ARRESTED = false;
            DOUBLE_CHECK_INDEX = 0;
            MISSION_PROMPT = "MISSION IN PROGRESS";
            FLASH_BLIP = false;

            // We take the keys from config file
            // --- KEYS -----------
            SAVE_VEHICLE_KEY = SCRIPT_SETTINGS.GetValue<Keys>("KEYS", "SaveVehicle", Keys.F9);
            // GetValue returns the given default, F9, L or F12, when an entry is missing or cannot
            // be read as a key.
            SAVED_VEHICLES_BLIP_KEY = SCRIPT_SETTINGS.GetValue<Keys>("KEYS", "SavedVehicleBlip", Keys.L);
            DISPLAY_INFOS_KEY = SCRIPT_SETTINGS.GetValue<Keys>("KEYS", "DisplayInfos", Keys.F12);
            // --- KEYS -----------

            // Initialize collections and obj
            PLAYER_PED_VIRTUAL_VEHICLES = new List<GtaVirtualVehicle>();
            PLAYER_PED_ACTIVE_VEHICLES = new Dictionary<long, Vehicle>();
            // Stays null until the first tick detects a character and sets the subfolder.
            PLAYER_SAVE_FILES_DIR = null;
            LAST_SAVED_VEHICLE_USED_ID = 0;
            // Initialize collections and obj

            if (!Directory.Exists(CARS_DIRECTORY))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(CARS_DIRECTORY);
            }

            // Get player's names if they have saved vhs
            // Initialize our dictionary
            FIRST_TIME_LOADING = new Dictionary<string, bool>();

            // Each direct subfolder of the save root is one character. Files lying directly in the
            // root are ignored, and an empty folder gets an empty list.
            foreach (string dirPath in Directory.GetDirectories(CARS_DIRECTORY))
            {
                FIRST_TIME_LOADING.Add(new DirectoryInfo(dirPath).Name, true);
                if (Directory.GetFiles(dirPath).Length != 0)
                {
                    SCRIPT_HEART.Add(new DirectoryInfo(dirPath).Name, XmlDeserialize(dirPath));
                }
                else
                {
                    SCRIPT_HEART.Add(new DirectoryInfo(dirPath).Name, new List<GtaVirtualVehicle>());
                }
            }
            // Get player's names if they have saved vhs

            Tick += GTA_Script_Tick;
            // KeyDown is hooked to an empty handler; every key action happens on KeyUp.
            KeyDown += GTA_Script_KeyDown;
            KeyUp += GTA_Script_KeyUp;
            // Routes the per-tick stats event to the drawing method.
            MonitoredDataChanged += FpsDataChanged;
        }

        /// <summary>
        /// Handles three keys independently. Two back-to-back synthetic calls with
        /// SAVED_VEHICLES_BLIP_KEY hide and then show the blips, which redraws them for the current
        /// set of vehicles.
        /// </summary>
        private void GTA_Script_KeyUp(object sender, KeyEventArgs e)
        {
            // If save vehicle button pressed
            if (e.KeyCode == SAVE_VEHICLE_KEY && PLAYER_PED.CurrentVehicle != null)
            {
                // SaveCurrentVehicle already notifies the player whether the vehicle was saved or
                // was already tracked.
                SaveCurrentVehicle(PLAYER_PED.CurrentVehicle);
                // If serialized, Map blips on the serialized vehicle, turn off it, then On it to disable the useless "VEHICLE" blip
                if (LOCATED_SAVED)
                {
                    // If blips are shown, they are hidden and shown again so the newly saved
                    // vehicle gets one. Script.Wait(100) pauses this script for 100 ms between the
                    // two calls.
                    GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                    Script.Wait(100);
                    GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                }
            }


            // Removing the serialized car and its blip if num 5 clicked if the car exists on map
            // If not just map it to get it back
            // And we co op of the same button to locate the car
            if (e.KeyCode == SAVED_VEHICLES_BLIP_KEY)
            {
                if (!LOCATED_SAVED)
                {
                    LOCATED_SAVED = true;
                }
                else
                {
                    LOCATED_SAVED = false;
                }

                if (LOCATED_SAVED)
                {
                    // Every tracked vehicle gets a fresh personal-vehicle blip in
                    // PLAYER_BLIP_COLOR. An old blip is removed first, so no vehicle keeps two.
                    if (PLAYER_PED_ACTIVE_VEHICLES.Count != 0)
                    {
                        for (int i = 0; i < PLAYER_PED_ACTIVE_VEHICLES.Values.ToList().Count; i++)
                        {
                            Vehicle CHECK_VEHICLE = PLAYER_PED_ACTIVE_VEHICLES.Values.ToList()[i];
                            if (CHECK_VEHICLE.CurrentBlip != null)
                            {
                                CHECK_VEHICLE.CurrentBlip.Remove();
                                CHECK_VEHICLE.AddBlip();
                                CHECK_VEHICLE.CurrentBlip.Sprite = BlipSprite.PersonalVehicleCar;
                                CHECK_VEHICLE.CurrentBlip.Color = (BlipColor)Enum.Parse(typeof(BlipColor), PLAYER_BLIP_COLOR);
                            }
                            else
                            {
                                CHECK_VEHICLE.AddBlip();
                                CHECK_VEHICLE.CurrentBlip.Sprite = BlipSprite.PersonalVehicleCar;
                                CHECK_VEHICLE.CurrentBlip.Color = (BlipColor)Enum.Parse(typeof(BlipColor), PLAYER_BLIP_COLOR);
                            }

                        }
                    }

                    // The last used vehicle is drawn red with a route, and it flashes only when
                    // FLASH_BLIP is set. The indexer requires this ID to still be a key; the code
                    // that removes tracked vehicles resets it to 0.
                    if (LAST_SAVED_VEHICLE_USED_ID != 0)
                    {
                        Vehicle LAST_SAVED_VEHICLE = PLAYER_PED_ACTIVE_VEHICLES[LAST_SAVED_VEHICLE_USED_ID];
                        LAST_SAVED_VEHICLE.CurrentBlip.Color = BlipColor.Red;
                        if (FLASH_BLIP)
                        {
                            LAST_SAVED_VEHICLE.CurrentBlip.IsFlashing = true;
                            LAST_SAVED_VEHICLE.CurrentBlip.ShowRoute = true;
                        }
                        else
                        {
                            LAST_SAVED_VEHICLE.CurrentBlip.IsFlashing = false;
                            LAST_SAVED_VEHICLE.CurrentBlip.ShowRoute = true;
                        }
                    }

                }
                else
                {
                    // Hiding removes the blip of every tracked vehicle.
                    for (int i = 0; i < PLAYER_PED_ACTIVE_VEHICLES.Values.ToList().Count; i++)
                    {
                        PLAYER_PED_ACTIVE_VEHICLES.Values.ToList()[i].CurrentBlip.Remove();
                    }
                }
            }

            // We display or not statistics infos
            if (e.KeyCode == DISPLAY_INFOS_KEY)
            {
                // Only toggles the flag; Tick checks it every tick to decide whether to draw.
                if (DISPLAY_STATS)
                {
                    DISPLAY_STATS = false;
                    UI.Notify("STAT INFOS HIDDEN");
                }
                else
                {
                    DISPLAY_STATS = true;
                    UI.Notify("STAT INFOS VISIBLE");
                }
            }
        }

        private void GTA_Script_KeyDown(object sender, KeyEventArgs e) { }

        /// <summary>
        /// The sections run in a fixed order each tick. A switch detected at the top sets
        /// SWITCH_COMPLETED, which the next block turns into RELOADING, so respawning starts on
        /// that same tick. Most sections are skipped or changed while Game.MissionFlag is set.
        /// </summary>
        private void GTA_Script_Tick(object sender, EventArgs e)
        {
            // Disable Location of the saved cars while a player switch is in progress
            if (Function.Call<bool>(Hash.IS_PLAYER_SWITCH_IN_PROGRESS) && LOCATED_SAVED)
            {
                GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
            }
            // Disable Location of the saved cars while a player switch is in progress

            #region PLAYER SWITCH AND RELOAD DUE ON SWITCH CONFIGURATION
            // We store our player character wise
            if (!Game.MissionFlag)
            {
                PLAYER_PED = Game.Player.Character;

                if (ACTIVE_PLAYER_WITNESS != null)
                {
                    // On a new character, the old character's live vehicles are deleted and
                    // untracked. Their records stay in SCRIPT_HEART and on disk.
                    if (ACTIVE_PLAYER_WITNESS != PLAYER_PED)
                    {
                        SWITCH_COMPLETED = true;
                        ACTIVE_PLAYER_WITNESS = PLAYER_PED;

                        UI.Notify("PLAYER CHANGED...");

                        if (PLAYER_PED_ACTIVE_VEHICLES.Count != 0)
                        {
                            foreach (Vehicle activeVehicle in PLAYER_PED_ACTIVE_VEHICLES.Values)
                            {
                                activeVehicle.IsPersistent = false;
                                activeVehicle.CurrentBlip.Remove();
                                activeVehicle.Delete();
                            }
                            PLAYER_PED_ACTIVE_VEHICLES.Clear();
                            LAST_SAVED_VEHICLE_USED_ID = 0L;
                        }

                        DOUBLE_CHECK_INDEX = 0;
                    }
                }
                else
                {
                    // The first tick with no witness counts as a switch, which triggers the
                    // initial load.
                    ACTIVE_PLAYER_WITNESS = PLAYER_PED;
                    SWITCH_COMPLETED = true;
                    DOUBLE_CHECK_INDEX = 0;
                }
            }
            // We store our player character wise

            // If player character switched
            if (!Game.MissionFlag && SWITCH_COMPLETED)
            {
                // This name selects the record list, the first-load flag and the save subfolder.
                PLAYER_PED_NAME = Enum.GetName(typeof(PedHash), (uint)Game.Player.Character.Model.Hash);

                if (!FIRST_TIME_LOADING.ContainsKey(PLAYER_PED_NAME))
                {
                    FIRST_TIME_LOADING.Add(PLAYER_PED_NAME, true);
                }

                // Stats events are held back until the first load of this character finishes.
                if (FIRST_TIME_LOADING[PLAYER_PED_NAME])
                {
                    DISABLE_EVENT_FIRING = true;
                    UI.ShowSubtitle(string.Format("LOADING {0} CARS FOR FIRST TIME ", PLAYER_PED_NAME), 10000);
                }
                else
                {
                    DISABLE_EVENT_FIRING = false;
                }

                // Both branches leave PLAYER_PED_VIRTUAL_VEHICLES pointing at the list stored in
                // SCRIPT_HEART, so changes persist across switches.
                if (!SCRIPT_HEART.ContainsKey(PLAYER_PED_NAME))
                {
                    SCRIPT_HEART.Add(PLAYER_PED_NAME, new List<GtaVirtualVehicle>());
                    PLAYER_PED_VIRTUAL_VEHICLES = SCRIPT_HEART[PLAYER_PED_NAME];
                    PLAYER_SAVE_FILES_DIR = PLAYER_PED_NAME + @"\";
                }
                else
                {
                    PLAYER_PED_VIRTUAL_VEHICLES = SCRIPT_HEART[PLAYER_PED_NAME];
                    PLAYER_SAVE_FILES_DIR = PLAYER_PED_NAME + @"\";
                }

                // A character with no folder yet gets one, so its first save has a place to go.
                if (!Directory.Exists(CARS_DIRECTORY + PLAYER_SAVE_FILES_DIR))
                {
                    Directory.CreateDirectory(CARS_DIRECTORY + PLAYER_SAVE_FILES_DIR);
                }

                SWITCH_COMPLETED = false;
                RELOADING = true;
                LAST_SAVED_VEHICLE_USED_ID = 0L;
                DOUBLE_CHECK_INDEX = 0;
            } // Exclusive RELOADING

            // We reload the vehicles
            if (!Game.MissionFlag && RELOADING)
            {
                // One record is respawned per tick. With 3 records, ticks spawn index 0, 1 and 2;
                // after the third, RELOAD_INDEX reaches 3, which equals Count, so loading ends and
                // the index returns to 0.
                if (PLAYER_PED_VIRTUAL_VEHICLES.Count != 0)
                {
                    ReloadEachVehicle(PLAYER_PED_VIRTUAL_VEHICLES[RELOAD_INDEX]);
                    RELOAD_INDEX++;

                    if (RELOAD_INDEX == PLAYER_PED_VIRTUAL_VEHICLES.Count)
                    {
                        RELOAD_INDEX = 0;
                        RELOADING = false;
                        DOUBLE_CHECK_INDEX = 0;
                        FIRST_TIME_LOADING[PLAYER_PED_NAME] = false;
                        DISABLE_EVENT_FIRING = false;
                    }
                }
                else
                {
                    // An empty list ends loading at once and clears the first-load flag.
                    RELOADING = false;
                    FIRST_TIME_LOADING[PLAYER_PED_NAME] = false;
                    DISABLE_EVENT_FIRING = false;
                    DOUBLE_CHECK_INDEX = 0;
                }
            } // Exclusive RELOADING

            // We display statistics infos
            // With all the verifications in the event data changed functionality called
            // We have optimized the overall res/sec and FPS
            // I recommand to turn off statistics during your gameplay that is the normal behaviour

            if (!Game.MissionFlag)
            {
                if (DISPLAY_STATS)
                {
                    // The counter runs 1 to 7. On the 7th tick the strings are recomputed and the
                    // counter returns to 0, so the values refresh once every 7 ticks.
                    FPS_INTERVAL++;
                    if (FPS_INTERVAL == 7)
                    {
                        FPS_STRING = string.Format("{0}", Math.Round(Game.FPS, 2));
                        TIME_STRING = World.CurrentDayTime.ToString();
                        if (PLAYER_PED.IsInFlyingVehicle)
                        {
                            // Altitude is the vehicle's Z minus the ground height beneath it,
                            // rounded to two decimals.
                            FLYING_ALTITUDE = string.Format("{0} Meters", Math.Round(PLAYER_PED.CurrentVehicle.Position.Z - World.GetGroundHeight(PLAYER_PED.CurrentVehicle.Position), 2));
                        }
                        FPS_INTERVAL = 0;
                    }
                    // Drawing happens on every tick, not just every 7th, because drawn text lasts
                    // only one frame.
                    if (!DISABLE_EVENT_FIRING)
                        OnFpsDataChanged(new EventArgs());
                }
            }
            else
            {
                if (DISPLAY_STATS)
                {
                    // During a mission only this prompt is drawn in place of the stats.
                    new UIText(MISSION_PROMPT, new Point(600, 10), 0.35F, Color.Yellow, GTA.Font.Pricedown, true, false, true).Draw();
                }
            }
            // We display statistics infos 
            #endregion

            // Each time we enter a saved vehicle that notification shows
            if (PLAYER_PED.IsInVehicle())
            {
                // Entering a tracked vehicle records its ID as last used, stops the flashing, and
                // notifies once per stay.
                if (PLAYER_PED_ACTIVE_VEHICLES.ContainsValue(PLAYER_PED.CurrentVehicle))
                {
                    LAST_SAVED_VEHICLE_USED_ID = RetrieveID(PLAYER_PED.CurrentVehicle);
                    FLASH_BLIP = false;

                    // The first tick back in a saved vehicle after being on foot redraws the
                    // blips, so the newly used vehicle is the one drawn red.
                    if (UPDATE_BLIPS)
                    {
                        // we check if the saved vehicles are located on the map
                        if (LOCATED_SAVED)
                        {
                            GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                            Script.Wait(100);
                            GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                        }

                        UPDATE_BLIPS = false;
                    }

                    IN_SAVED_CAR = true;
                    if (!NOTIFIED)
                    {
                        UI.Notify("ENTERED A SAVED VEHICLE...");
                        NOTIFIED = true;
                    }
                }
            }
            else
            {
                // On foot, the next entry into a saved vehicle is marked for a blip refresh.
                UPDATE_BLIPS = true;
                if (IN_SAVED_CAR)
                {
                    // The exited vehicle is snapshotted so its record and file hold where it was
                    // left. CurrentVehicle can still be set while the exit is in progress;
                    // otherwise LastVehicle is used.
                    IN_SAVED_CAR = false;

                    // We update the position/Player relative things info from the exited saved car
                    if (Game.Player.Character.CurrentVehicle == null)
                    {
                        UpdateExitedSavedCarPosition(Game.Player.Character.LastVehicle);
                    }
                    else
                    {
                        UpdateExitedSavedCarPosition(Game.Player.Character.CurrentVehicle);
                    }
                    // We update the position/Player relative things info from the exited saved car

                    NOTIFIED = false;
                    UI.Notify("EXITED A SAVED VEHICLE...");
                }
            }

            #region REBLIP VEH AFTER QUIT

            // Rebliping after we are out of saved vehicles after being into it
            if (LAST_SAVED_VEHICLE_USED_ID != 0)
            {
                // Being back in the last used vehicle stops its flashing.
                if (PLAYER_PED.IsInVehicle(PLAYER_PED_ACTIVE_VEHICLES[LAST_SAVED_VEHICLE_USED_ID]) && FLASH_BLIP)
                {
                    FLASH_BLIP = false;
                }
            }
            // Rebliping after we are out of saved vehicles after being into it 
            #endregion

            #region FIRE VEHICLE SUPPRESSION --- ALL VEHICLES DESTROYED OR ON FIRE
            // The script's very heavy part, and the UNSAVE/SAVE on fire attributes option

            List<Vehicle> CHECKED_VEHICLES = PLAYER_PED_ACTIVE_VEHICLES.Values.ToList();

            // The check walks a copy of the values, so removing entries from the dictionary inside
            // the loop does not disturb the iteration. A submerged level of 1 means the vehicle is
            // fully under water.
            if (CHECKED_VEHICLES.Count != 0)
            {
                for (int i = 0; i < CHECKED_VEHICLES.Count; i++)
                {
                    if (Function.Call<float>(Hash.GET_ENTITY_SUBMERGED_LEVEL, CHECKED_VEHICLES[i]) == 1 || CHECKED_VEHICLES[i].IsOnFire)
                    {
                        // The vehicle is released and untracked, its record is removed and its
                        // file deleted. The game object itself is not deleted here.
                        CHECKED_VEHICLES[i].IsPersistent = false;
                        CHECKED_VEHICLES[i].CurrentBlip.Remove();

                        // we check if deleted vehicle was the last saved vh used if yes we reset 
                        long keyVehicle = RetrieveID(CHECKED_VEHICLES[i]);
                        // Clearing the last used ID keeps later code from indexing a key that no
                        // longer exists.
                        if (LAST_SAVED_VEHICLE_USED_ID == keyVehicle)
                        {
                            LAST_SAVED_VEHICLE_USED_ID = 0L;
                        }
                        PLAYER_PED_ACTIVE_VEHICLES.Remove(keyVehicle);
                        DOUBLE_CHECK_INDEX = 0;
     
                        // Backup
                        PLAYER_PED_VIRTUAL_VEHICLES.Remove(GetGtaVirtualVehicleWithID(keyVehicle, PLAYER_PED_VIRTUAL_VEHICLES));

                        // Removing file from here directory
                        // We save memory by unsaving only files that we are capable of management  
                        FileInfo[] SAVE_FILES = new DirectoryInfo(CARS_DIRECTORY + PLAYER_SAVE_FILES_DIR).GetFiles();

                        // Saved files start with the ID, as XmlSerializeOne names them. Only the
                        // first matching name in the listing is deleted.
                        for (int l = 0; l < SAVE_FILES.Length; l++)
                        {
                            if (SAVE_FILES[l].Name.StartsWith(keyVehicle.ToString()))
                            {
                                File.Delete(SAVE_FILES[l].FullName);
                                break;
                            }
                        }
                        // Removing file from here directory

                        UI.Notify("VEHICLE DESTROYED AND UNSAVED...");
                    }
                }
            }
            #endregion


            #region MISSION RELOAD
            // Mission reload ---- Rebliping saved vehicle after a mission when the vehicle was destroyed after a mission
            if (Game.MissionFlag)
            {
                // On the first mission tick after MISSION_ENDED is armed, shown blips are hidden,
                // so blips stay off during missions.
                if (MISSION_ENDED)
                {
                    if (LOCATED_SAVED)
                    {
                        GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                    }
                    MISSION_ENDED = false;
                }
                // Marks the mission so the first non-mission tick afterwards runs the rebuild
                // below.
                WAS_IN_MISSION = true;
            }
            else
            {
                // This runs once when a mission ends. If the last used vehicle's display name
                // reads "CARNOTFOUND", it is rebuilt from its record under the same ID.
                // MISSION_ENDED is then armed.
                if (WAS_IN_MISSION)
                {
                    if (LAST_SAVED_VEHICLE_USED_ID != 0)
                    {
                        if (PLAYER_PED_ACTIVE_VEHICLES[LAST_SAVED_VEHICLE_USED_ID].DisplayName == "CARNOTFOUND")
                        {
                            PLAYER_PED_ACTIVE_VEHICLES.Remove(LAST_SAVED_VEHICLE_USED_ID);
                            // The rebuilt vehicle goes back under the same key, so the record,
                            // file name and dictionary still share one ID.
                            PLAYER_PED_ACTIVE_VEHICLES.Add(LAST_SAVED_VEHICLE_USED_ID, ReloadVehicleAfterMission(GetGtaVirtualVehicleWithID(LAST_SAVED_VEHICLE_USED_ID, PLAYER_PED_VIRTUAL_VEHICLES)));
                        }

                        // If blips are hidden, they are shown with the last used vehicle flashing.
                        if (!LOCATED_SAVED)
                        {
                            // We want to flash the left blip
                            FLASH_BLIP = true;
                            GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                        }
                    }
                    MISSION_ENDED = true;
                    WAS_IN_MISSION = false;
                }
            }
            #endregion

            #region KILL AND ARRESTED
            // Killed and Arrested

            // Killed
            if (!Game.MissionFlag)
            {
                // Death is latched here and handled on the first tick the player is alive again.
                if (PLAYER_PED.IsDead)
                {
                    PLAYER_KILLED = true;
                }
                // Arrested
                if (Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, false))
                {
                    PLAYER_ARRESTED = true;
                }

                // After killed
                if (PLAYER_KILLED && PLAYER_PED.IsAlive)
                {
                    // After a respawn, hidden blips are shown so the last used vehicle flashes
                    // with a route.
                    if (!LOCATED_SAVED)
                    {
                        // We want to flash the left blip
                        FLASH_BLIP = true;
                        GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                    }
                    PLAYER_KILLED = false;
                }

                // After arrested
                if (PLAYER_ARRESTED && !Function.Call<bool>(Hash.IS_PLAYER_BEING_ARRESTED, Game.Player, false))
                {
                    // Once the arrest state ends, hidden blips are shown the same way as after a
                    // death.
                    if (!LOCATED_SAVED)
                    {
                        // We want to flash the left blip
                        FLASH_BLIP = true;
                        GTA_Script_KeyUp(this, new KeyEventArgs(SAVED_VEHICLES_BLIP_KEY));
                    }
                    PLAYER_ARRESTED = false;
                }
            } 
            #endregion

            #region DOUBLE VEHICLE SUPPRESSION !!!HEAVY
            // Double vehicle suppression // We limit to 50 metters to avoid much more problems
            if (PLAYER_PED_ACTIVE_VEHICLES.Count != 0 && !RELOADING)
            {
                // Checks one tracked vehicle per tick, so with 4 tracked vehicles each is checked
                // every 4th tick. It looks for same-model vehicles within 50 m and deletes the
                // first untracked one, not occupied by the player, whose name, plate and model
                // hash match.
                Vehicle CHECKIN_VEHICLE = PLAYER_PED_ACTIVE_VEHICLES.Values.ToList()[DOUBLE_CHECK_INDEX];
                Vehicle[] SEARCHED_VEHS = World.GetNearbyVehicles(CHECKIN_VEHICLE.Position, 50f, CHECKIN_VEHICLE.Model);

                if (SEARCHED_VEHS != null)
                {
                    if (SEARCHED_VEHS.Length != 0)
                    {
                        for (int i = 0; i < SEARCHED_VEHS.Length; i++)
                        {
                            GtaVirtualVehicle SEARCHED_GVV = VehicleExtensions.ToGtaVirtualVehicleForCompare(SEARCHED_VEHS[i]);
                            // The compare record of the checked vehicle is rebuilt on every inner
                            // iteration.
                            GtaVirtualVehicle CHECKIN_GVV = VehicleExtensions.ToGtaVirtualVehicleForCompare(CHECKIN_VEHICLE);
                            if (SEARCHED_GVV.VehicleName == CHECKIN_GVV.VehicleName && SEARCHED_GVV.NumberPlate == CHECKIN_GVV.NumberPlate && SEARCHED_GVV.ModelHash == CHECKIN_GVV.ModelHash && !PLAYER_PED_ACTIVE_VEHICLES.ContainsValue(SEARCHED_VEHS[i]) && !PLAYER_PED.IsInVehicle(SEARCHED_VEHS[i]))
                            {
                                SEARCHED_VEHS[i].IsPersistent = false;
                                SEARCHED_VEHS[i].MarkAsNoLongerNeeded();
                                Function.Call(Hash.SET_ENTITY_AS_MISSION_ENTITY, SEARCHED_VEHS[i], true, true);
                                SEARCHED_VEHS[i].Delete();
                                // At most one duplicate is deleted per tick.
                                break;
                            }
                        }
                    }
                }
                DOUBLE_CHECK_INDEX++;

                // The index wraps to 0 after the last vehicle.
                if (DOUBLE_CHECK_INDEX == PLAYER_PED_ACTIVE_VEHICLES.Count)
                {
                    DOUBLE_CHECK_INDEX = 0;
                }
            } 
            #endregion

            #region HELI STABILITY


            // We check continuesly if there are the helicopters in reloaded actives
            // Normalliy helis crash but saved file will allways make them stables
            // if they were stable so we check in the BACKUP
            // And position them as the were normally
            if (!Game.MissionFlag && !RELOADING)
            {
                // Runs on every non-mission tick outside loading. A stopped, unoccupied tracked
                // helicopter whose record type is "Helicopters" is moved back to its saved spot
                // and heading. That spot is refreshed whenever the player leaves the helicopter.
                for (int i = 0; i < PLAYER_PED_VIRTUAL_VEHICLES.Count; i++)
                {
                    GtaVirtualVehicle GTAVH = PLAYER_PED_VIRTUAL_VEHICLES[i];
                    if (GTAVH.VehicleType == "Helicopters")
                    {
                        if (PLAYER_PED_ACTIVE_VEHICLES.ContainsKey(GTAVH.ID))
                        {
                            Vehicle HELI = PLAYER_PED_ACTIVE_VEHICLES[GTAVH.ID];
                            if (HELI.IsStopped && !PLAYER_PED.IsInVehicle(HELI))
                            {
                                // The test uses a box of 0.5 m on each axis, so small drift does
                                // not trigger a move.
                                if (!Function.Call<bool>(Hash.IS_ENTITY_AT_COORD, HELI, GTAVH.PositionX, GTAVH.PositionY, GTAVH.PositionZ, 0.5F, 0.5F, 0.5F, false, true, 0))
                                {
                                    Function.Call(Hash._SET_ENTITY_COORDS_2, HELI, GTAVH.PositionX, GTAVH.PositionY, GTAVH.PositionZ, true, false, false, true);
                                    HELI.Heading = GTAVH.Heading;
                                    // After teleporting, the helicopter is placed on the ground
                                    // instead of staying at the exact stored height.
                                    HELI.PlaceOnGround();
                                }
                            }
                        }
                    }
                }
            }
            #endregion
        }
    }
}
