/*
 * Tests the edge cases under the jobs, each in a fresh folder from HostTest: a stray file in a
 * character folder, the reach of the clean-up at respawn, when the overlay first draws, leaving a
 * vehicle that was never saved, and when markers flash.
 */
using System.IO;
using GTA;
using Xunit;

namespace VehiclesKeeperV.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests : HostTest
    {
        [Fact]
        public void AFolderHoldingAFileThatIsNotARecordEndsTheScriptAtStartUp()
        {
            Directory.CreateDirectory(SAVES + "Trevor");
            // One file that does not parse as a record, in any character folder, must stop the
            // whole script at start-up.
            File.WriteAllText(SAVES + "Trevor/notes.xml", "<notes />");
            string output = Start();
            Assert.Contains("SCRIPT ENDED: System.InvalidOperationException", output);
        }

        [Fact]
        public void RespawnRemovesOnlySameModelVehiclesWithinOneAndAHalfUnits()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            // The near adder is 1 unit from the saved spot and must be removed; the far one at 2
            // and the blista at 1 stay, so three remain with the rebuilt adder.
            Do("switch Trevor", "spawn adder 1 0 0", "spawn adder 2 0 0", "spawn blista 0 1 0");
            Vehicle near = World.Vehicles[0], far = World.Vehicles[1], other = World.Vehicles[2];

            Do("switch Franklin");
            Assert.DoesNotContain(near, World.Vehicles);
            Assert.Contains(far, World.Vehicles);
            Assert.Contains(other, World.Vehicles);
            Assert.Equal(3, World.Vehicles.Count);
        }

        [Fact]
        public void TheOverlayWaitsUntilTheFirstLoadIsDone()
        {
            Do("spawn adder 0 0 0", "spawn blista 10 0 0");
            Save(0);
            Save(1);
            // Straight after Start nothing is drawn until a frame runs.
            Start();
            Assert.Empty(UI.Texts);
            Do("run 1");
            Assert.Contains("Franklin", UI.Texts);
        }

        [Fact]
        public void LeavingAVehicleThatIsNotSavedChangesNothing()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            Do("spawn blista 10 0 0", "enter 1", "drive 50 0 0");
            Assert.Equal("", Do("exit"));
            Assert.Single(Saved());
        }

        [Fact]
        public void MarkersFlashOnlyAfterAMissionDeathOrArrestAndOnlyWhenTheyWereOff()
        {
            Do("spawn adder 0 0 0");
            Save(0);
            Blip blip = Vehicle("ADDER").CurrentBlip;

            // With markers on, death, respawn and a mission must leave them steady.
            Do("key L", "die", "respawn", "mission start", "mission end");
            Assert.True(blip.Exists);
            Assert.False(blip.IsFlashing);

            // Once L turns them off, a mission makes them come back flashing, and entering the
            // vehicle stops the flashing.
            Do("key L", "mission start", "mission end");
            Assert.True(blip.IsFlashing);
            Do("enter 0");
            Assert.False(blip.IsFlashing);
        }
    }
}
