/*
 * Each test builds a scene with HostTest's Do commands (spawn, set, enter, key, run, switch,
 * mission and others), then checks the command output, World.Vehicles, blips, UI.Texts and the
 * record files under SAVES. Save runs enter, F9 and exit, and Start makes a fresh host in the same
 * folder, so a test can save, restart and see what comes back. HostTest gives each test a new temp
 * folder and parallel runs are disabled, so the static World and UI state and the working
 * directory serve one test at a time. The last class checks the debug form without a host.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GTA;
using GTA.Math;
using GTA.Native;
using Xunit;

namespace VehiclesKeeperV.Tests
{
    /// <summary>
    /// One test for each thing the script does.
    /// </summary>
    public class JobTests : HostTest
    {
        [Fact]
        public void StartUpReadsTheIniKeysAndLoadsEveryCharacterFolder()
        {
            // Rebinding the save key before Start shows the key is read from the ini at start-up:
            // afterwards F9 must do nothing and F5 must save.
            File.WriteAllText(INI, File.ReadAllText(INI).Replace("SaveVehicle=F9", "SaveVehicle=F5"));
            // An empty Michael folder gives the later switch a character with no records to load.
            Directory.CreateDirectory(SAVES + "Michael");
            Start();

            Assert.DoesNotContain("VEHICLE SAVED", Do("spawn adder 0 0 0", "enter 0", "key F9"));
            Assert.Contains("VEHICLE SAVED", Do("key F5"));
            // The switch takes Franklin's adder out of the world and loads nothing for Michael, so
            // the world must end empty without the script stopping.
            string output = Do("exit", "switch Michael");
            Assert.Contains("LOADING Michael CARS FOR FIRST TIME", output);
            Assert.DoesNotContain("SCRIPT ENDED", output);
            Assert.Empty(World.Vehicles);
        }

        [Fact]
        public void RespawnRebuildsEachRecordWithItsState()
        {
            // Each set covers a different kind of state (plain colour, custom colour, plate, mod
            // level, toggle mod, neon side and neon colour), so the restart can check that each
            // one comes back.
            Do("spawn adder 5 6 0 90", "set 0 PrimaryColor MetallicRed", "set 0 CustomPrimaryColor 10,20,30", "set 0 NumberPlate KEEPME",
                "set 0 Engine 3", "set 0 Turbo true", "set 0 Front true", "set 0 NeonLightsColor 1,2,3");
            Save(0);

            // Start returns only the new host's output, which must show the first load of
            // Franklin's single record.
            Assert.Contains("LOADING Franklin CARS FOR FIRST TIME", Start());
            Vehicle v = Vehicle("ADDER");
            Assert.Equal(new Vector3(5, 6, 0), v.Position);
            Assert.Equal(90f, v.Heading);
            Assert.Equal(VehicleColor.MetallicRed, v.PrimaryColor);
            Assert.Equal(new[] { 10, 20, 30 }, new[] { v.CustomPrimaryColor.R, v.CustomPrimaryColor.G, v.CustomPrimaryColor.B }.Select(c => (int)c));
            Assert.Equal("KEEPME", v.NumberPlate);
            Assert.Equal(3, v.GetMod(VehicleMod.Engine));
            // Slots, toggles and neon sides that were never set are checked too, so a rebuild that
            // turned everything on would fail here.
            Assert.Equal(-1, v.GetMod(VehicleMod.Brakes));
            Assert.True(v.IsToggleModOn(VehicleToggleMod.Turbo));
            Assert.False(v.IsToggleModOn(VehicleToggleMod.TireSmoke));
            Assert.True(v.IsNeonLightsOn(VehicleNeonLight.Front));
            Assert.False(v.IsNeonLightsOn(VehicleNeonLight.Left));
            Assert.Equal(3, v.NeonLightsColor.B);
            Assert.True(v.IsPersistent);

            // We keep a record whose model the game no longer has, as from a removed add-on: the start goes on without it.
            string record = Assert.Single(Directory.GetFiles(SAVES + "Franklin"));
            // Only the model hash is replaced, so the record still reads as a record but names a
            // model that cannot be built.
            File.WriteAllText(record, Regex.Replace(File.ReadAllText(record), "<ModelHash>.*</ModelHash>", "<ModelHash>12345</ModelHash>"));
            // Running Start on a task with a five-second wait turns a hang while loading into a
            // failed assert rather than a stuck run; the record must then survive and saving must
            // still work.
            Assert.True(Task.Run(() => Start()).Wait(5000));
            Assert.Empty(World.Vehicles);
            Assert.True(File.Exists(record));
            Assert.Contains("VEHICLE SAVED", Do("spawn blista 0 0 0", "enter 0", "key F9"));
        }

        [Fact]
        public void SaveWritesOneRecordOnceAndNothingOnFoot()
        {
            // On foot, F9 must print nothing containing VEHICLE and write no file.
            Do("spawn adder 0 0 0");
            Assert.DoesNotContain("VEHICLE", Do("key F9"));
            Assert.Empty(Saved());

            Assert.Contains("VEHICLE SAVED", Do("enter 0", "key F9"));
            // A second F9 in the same vehicle must be refused, leaving one file.
            Assert.Contains("VEHICLE ALREADY SAVED...", Do("key F9"));
            // Record names are digits, a dash and the display name, such as 123-ADDER.xml.
            Assert.Matches(@"^\d+-ADDER\.xml$", Assert.Single(Saved()));
            Assert.True(Vehicle("ADDER").IsPersistent);
        }

        [Fact]
        public void MarkersToggleWithTheLastUsedInRed()
        {
            // The blista is saved second, so it is the last used vehicle that the red marker must
            // pick.
            Do("spawn adder 0 0 0", "spawn blista 10 0 0");
            Save(0);
            Save(1);
            Blip adder = Vehicle("ADDER").CurrentBlip, blista = Vehicle("BLISTA").CurrentBlip;

            // L turns markers on: the older save gets a yellow personal-car marker, the last used
            // a red one with a route and no flashing.
            Do("key L");
            Assert.True(adder.Exists);
            Assert.Equal(BlipSprite.PersonalVehicleCar, adder.Sprite);
            Assert.Equal(BlipColor.Yellow, adder.Color);
            Assert.Equal(BlipColor.Red, blista.Color);
            Assert.True(blista.ShowRoute);
            Assert.False(blista.IsFlashing);

            // A vehicle saved while markers are on gets its marker at once.
            Do("spawn duster 20 0 0");
            Save(2);
            Assert.Equal(BlipSprite.PersonalVehicleCar, Vehicle("DUSTER").CurrentBlip.Sprite);

            Do("key L");
            Assert.False(adder.Exists || blista.Exists);
        }

        [Fact]
        public void StatsToggleHidesAndShowsTheOverlay()
        {
            // Hiding the overlay must clear every text; showing it again must bring back the
            // character name.
            Assert.Contains("STAT INFOS HIDDEN", Do("key F12"));
            Assert.Empty(UI.Texts);
            Assert.Contains("STAT INFOS VISIBLE", Do("key F12"));
            Assert.Contains("Franklin", UI.Texts);
        }

        [Fact]
        public void OverlayShowsTheStatsOrTheMission()
        {
            // The buzzard starts 30 units up, which the overlay must show as 30 Meters.
            Do("spawn buzzard 0 0 30");
            Save(0);
            Do("enter 0", "run 7");
            Assert.Contains("Franklin", UI.Texts);
            Assert.Contains("1", UI.Texts);
            Assert.Contains("30 Meters", UI.Texts);
            Assert.Contains("Name: BUZZARD", UI.Texts);
            // The time must read as hh:mm:ss, and the last check wants some other plain number on
            // screen than the count of 1.
            Assert.Contains(UI.Texts, t => t != null && Regex.IsMatch(t, @"^\d\d:\d\d:\d\d$"));
            Assert.Contains(UI.Texts, t => t != null && Regex.IsMatch(t, @"^[\d.]+$") && t != "1");

            // During a mission the overlay must shrink to this single line.
            Do("mission start");
            Assert.Equal(new[] { "MISSION IN PROGRESS" }, UI.Texts);
        }

        [Fact]
        public void ParachuteOncePerFlightWhileTheOverlayIsOn()
        {
            // Given counts parachute ammo handed out, so each grant here raises it by 10.
            var given = Game.Player.Character.Weapons.Given;
            Do("spawn buzzard 0 0 30", "enter 0", "run 3");
            Assert.Equal(10, given[WeaponHash.Parachute]);
            // Getting out and back in counts as a new flight and must grant again.
            Do("exit", "enter 0");
            Assert.Equal(20, given[WeaponHash.Parachute]);
            // With the overlay hidden by F12, entering must grant nothing.
            Do("exit", "key F12", "enter 0", "run 2");
            Assert.Equal(20, given[WeaponHash.Parachute]);
        }

        [Fact]
        public void LeavingASavedVehicleRewritesItsRecord()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            string file = Assert.Single(Saved());

            // Two frames inside must still announce the entry once; the drive and the new colour
            // are what the exit must write.
            string entered = Do("enter 0", "run 2", "drive 40 50 0", "set 0 PrimaryColor MetallicBlue");
            Assert.Single(Regex.Matches(entered, "ENTERED A SAVED VEHICLE"));
            string exited = Do("exit");
            Assert.Contains("VEHICLE UPDATED", exited);
            Assert.Contains("EXITED A SAVED VEHICLE...", exited);
            // The exit must rewrite the same file rather than add a new one.
            Assert.Equal(new[] { file }, Saved());
            string record = File.ReadAllText(SAVES + "Franklin/" + file);
            Assert.Contains("<PositionX>40</PositionX>", record);
            Assert.Contains("<PrimaryColor>MetallicBlue</PrimaryColor>", record);
        }

        [Fact]
        public void SwitchTakesTheVehiclesOutAndBackWithMarkersOff()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            Do("key L");

            // Switching away removes Franklin's vehicle from the world but keeps its record.
            Assert.Contains("PLAYER CHANGED...", Do("switch Trevor"));
            Assert.Empty(World.Vehicles);
            Assert.Single(Saved());

            // Markers must be off after the switch back, so this L turns them on and the rebuilt
            // adder must have one.
            Do("switch Franklin", "key L");
            Assert.True(Vehicle("ADDER").CurrentBlip.Exists);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ABurningOrSunkVehicleIsUnsavedAndTheScriptGoesOn(int frames)
        {
            // The theory repeats the same steps with one and with two frames run before the fire.
            Do("spawn adder 0 0 0", "spawn blista 100 0 0");
            Save(0);
            Save(1);
            Do("run " + frames);

            // Only the burning blista loses its record; the adder's file must stay.
            string output = Do("set 1 IsOnFire true");
            Assert.Contains("VEHICLE DESTROYED AND UNSAVED...", output);
            Assert.DoesNotContain("SCRIPT ENDED", output);
            Assert.Matches("-ADDER.xml$", Assert.Single(Saved()));

            // A submerged level of 1 counts as sunk and removes the last record, and a later save
            // shows the script is still running.
            Assert.Contains("VEHICLE DESTROYED AND UNSAVED...", Do("set 0 SubmergedLevel 1"));
            Assert.Empty(Saved());
            Do("spawn duster 0 0 0");
            Assert.Contains("VEHICLE SAVED", Save(2));
        }

        [Fact]
        public void AfterAMissionTheLostVehicleIsRebuiltAndFlashes()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            string file = Assert.Single(Saved());

            // Deleting the adder mid-mission makes the mission's end rebuild it from its record
            // under the same file, with a red flashing marker and a route.
            Do("mission start", "delete 0", "run 2", "mission end");
            Blip blip = Vehicle("ADDER").CurrentBlip;
            Assert.True(blip.Exists && blip.IsFlashing && blip.ShowRoute);
            Assert.Equal(BlipColor.Red, blip.Color);
            Assert.Equal(new[] { file }, Saved());

            // Starting another mission must take the marker away again.
            Do("mission start");
            Assert.False(blip.Exists);
        }

        [Fact]
        public void AfterDeathOrArrestTheMarkersComeOnFlashing()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            Blip blip = Vehicle("ADDER").CurrentBlip;

            // Death removes the markers and respawn brings them back flashing, though L was never
            // pressed.
            Do("die", "run 2");
            Assert.False(blip.Exists);
            Do("respawn");
            Assert.True(blip.Exists && blip.IsFlashing);

            // L turns the flashing markers off first, so release finds them off and must bring
            // them on flashing.
            Do("key L", "arrest", "run 2");
            Assert.False(blip.Exists);
            Do("release");
            Assert.True(blip.Exists && blip.IsFlashing);
        }

        [Fact]
        public void AnUntrackedCopyNearASavedVehicleIsDeleted()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            string plate = Vehicle("ADDER").NumberPlate;
            Do("spawn adder 30 0 0", "spawn adder 35 0 0", "spawn adder 40 0 0");
            Vehicle copy = World.Vehicles[1], ridden = World.Vehicles[2], other = World.Vehicles[3];

            // The copy and the ridden adder both get the saved plate; after three frames only the
            // empty copy must go, while the ridden one and the third, with its own plate, stay.
            Do("enter 2", "set 2 NumberPlate " + plate, "set 1 NumberPlate " + plate, "run 3");
            Assert.DoesNotContain(copy, World.Vehicles);
            Assert.Contains(ridden, World.Vehicles);
            Assert.Contains(other, World.Vehicles);
        }

        [Fact]
        public void AStoppedSavedHelicopterIsPutBackAtItsSpot()
        {
            Do("spawn buzzard 0 0 0 45");
            Save(0);
            Vehicle heli = Vehicle("BUZZARD");

            // While moving at speed 5, the helicopter may be moved; once its speed is 0 it must
            // snap back to its saved spot and heading of 45.
            Do("set 0 Speed 5", "set 0 Position 20,0,0", "set 0 Heading 10", "run 2");
            Assert.Equal(20f, heli.Position.X);
            Do("set 0 Speed 0");
            Assert.Equal(new Vector3(0, 0, 0), heli.Position);
            Assert.Equal(45f, heli.Heading);

            // With the player inside, the same move must be left alone.
            Do("enter 0", "set 0 Position 20,0,0", "run 2");
            Assert.Equal(20f, heli.Position.X);
        }

        [Fact]
        public void CompareCaptureTakesOnlyTheIdentifyingFields()
        {
            Vehicle v = World.CreateVehicle(new Model(Function.Call<int>(Hash.GET_HASH_KEY, "adder")), new Vector3(1, 2, 3), 4);
            v.SecondaryColor = VehicleColor.Chrome;
            v.InstallModKit();
            v.SetMod(VehicleMod.Engine, 2, false);

            // Besides type, name, colours, plate and hash, every field must stay at its default,
            // even the engine mod set above; MetallicBlack is what the adder's unset primary
            // colour reads.
            GtaVirtualVehicle record = v.ToGtaVirtualVehicleForCompare();
            Assert.Equal(new[] { "Super", "ADDER", "MetallicBlack", "Chrome", v.NumberPlate },
                new[] { record.VehicleType, record.VehicleName, record.PrimaryColor, record.SecondaryColor, record.NumberPlate });
            Assert.Equal(v.Model.Hash, record.ModelHash);
            Assert.Equal(0, record.ID);
            Assert.Equal(0f, record.PositionX);
            Assert.Null(record.CustomPrimaryColor);
            Assert.Empty(record.RegisteredModsValues);
        }
    }

    public class DebugFormTest
    {
        [Fact]
        public void DisplayTextAppendsALine()
        {
            using (var form = new DEBUG_FORM())
            {
                form.DisplayText("one");
                form.DisplayText("two");
                // Each call adds its text and a "\n" to the form's first control.
                Assert.Equal("one\ntwo\n", form.Controls[0].Text);
            }
        }
    }
}
