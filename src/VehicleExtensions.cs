/*
 * Turns a live game vehicle into a GtaVirtualVehicle that no longer depends on the game object.
 * The two full versions read the same fields in the same order and differ only in where the ID
 * comes from. One stamps the current time and the other takes the caller's value. Both store enum
 * values as their names through ToString, read body health through a native call, and then fill
 * the neon, toggle-mod and mod lists. A third, lighter version copies only type, name, model hash,
 * the two main colours and the plate. It leaves ID, position and the other fields at their
 * defaults.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;


namespace VehiclesKeeperV
{
    public static class VehicleExtensions
    {
        /// <summary>
        /// Takes a full snapshot with a fresh time-based ID. Two calls within the same millisecond
        /// produce the same ID.
        /// </summary>
        public static GtaVirtualVehicle ToGtaVirtualVehicle(this Vehicle VehicleToCast)
        {
            var TempGtaVirtualVehicle = new GtaVirtualVehicle();

            // The ID is the zero-padded date and time down to the millisecond, read once. At
            // 2024-03-05 14:07:09.045 it is 20240305140709045.
            TempGtaVirtualVehicle.ID = long.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            // Enum values are stored as their names, so a reader must parse the names back to get
            // the values.
            TempGtaVirtualVehicle.VehicleType = VehicleToCast.ClassType.ToString();
            TempGtaVirtualVehicle.VehicleName = VehicleToCast.DisplayName;
            TempGtaVirtualVehicle.ModelHash = VehicleToCast.Model.Hash;
            // Position is read once for each axis, and the three floats are stored separately so
            // the class holds no game vector type.
            TempGtaVirtualVehicle.PositionX = VehicleToCast.Position.X;
            TempGtaVirtualVehicle.PositionY = VehicleToCast.Position.Y;
            TempGtaVirtualVehicle.PositionZ = VehicleToCast.Position.Z;
            TempGtaVirtualVehicle.Heading = VehicleToCast.Heading;
            TempGtaVirtualVehicle.PrimaryColor = VehicleToCast.PrimaryColor.ToString();
            TempGtaVirtualVehicle.SecondaryColor = VehicleToCast.SecondaryColor.ToString();
            TempGtaVirtualVehicle.CustomPrimaryColor = VehicleToCast.CustomPrimaryColor.ToString();
            TempGtaVirtualVehicle.CustomSecondaryColor = VehicleToCast.CustomSecondaryColor.ToString();
            TempGtaVirtualVehicle.DirtLevel = VehicleToCast.DirtLevel;
            TempGtaVirtualVehicle.Livery = VehicleToCast.Livery;
            // Body health comes from a native function call, not a wrapper property, and is
            // returned as a float.
            TempGtaVirtualVehicle.BodyHealth = Function.Call<float>(Hash._GET_VEHICLE_BODY_HEALTH_2, VehicleToCast);
            TempGtaVirtualVehicle.LockStatus = VehicleToCast.LockStatus.ToString();
            TempGtaVirtualVehicle.NumberPlate = VehicleToCast.NumberPlate;
            TempGtaVirtualVehicle.NumberPlateType = VehicleToCast.NumberPlateType.ToString();
            TempGtaVirtualVehicle.PearlescentColor = VehicleToCast.PearlescentColor.ToString();
            TempGtaVirtualVehicle.RimColor = VehicleToCast.RimColor.ToString();
            TempGtaVirtualVehicle.RoofState = VehicleToCast.RoofState.ToString();
            TempGtaVirtualVehicle.TireSmokeColor = VehicleToCast.TireSmokeColor.ToString();
            TempGtaVirtualVehicle.WheelType = VehicleToCast.WheelType.ToString();
            TempGtaVirtualVehicle.WindowTint = VehicleToCast.WindowTint.ToString();
            TempGtaVirtualVehicle.NeonLightsColor = VehicleToCast.NeonLightsColor.ToString();

            // Walks every VehicleNeonLight value in enum order and keeps only the lit sides. With
            // no lights on, the list stays empty.
            foreach (VehicleNeonLight Pos in Enum.GetValues(typeof(VehicleNeonLight)))
            {
                if (VehicleToCast.IsNeonLightsOn(Pos))
                {
                    TempGtaVirtualVehicle.NeonLightsPos.Add(Pos);
                }
            }

            // Only these three toggle mods are checked. Each one is added only when it is on,
            // always in the order Turbo, XenonHeadlights, TireSmoke.
            if (VehicleToCast.IsToggleModOn(VehicleToggleMod.Turbo))
            {
                TempGtaVirtualVehicle.ToggleMods.Add(VehicleToggleMod.Turbo);
            }
            if (VehicleToCast.IsToggleModOn(VehicleToggleMod.XenonHeadlights))
            {
                TempGtaVirtualVehicle.ToggleMods.Add(VehicleToggleMod.XenonHeadlights);
            }
            if (VehicleToCast.IsToggleModOn(VehicleToggleMod.TireSmoke))
            {
                TempGtaVirtualVehicle.ToggleMods.Add(VehicleToggleMod.TireSmoke);
            }

            // Every VehicleMod value is recorded whether fitted or not, so the list has exactly
            // one entry per enum member. If GetMod returns 3 for a mod, its entry reads "<mod
            // name>=3".
            foreach (VehicleMod Mod in Enum.GetValues(typeof(VehicleMod)))
            {
                TempGtaVirtualVehicle.RegisteredModsValues.Add($"{Mod}={VehicleToCast.GetMod(Mod)}");
            }

            return TempGtaVirtualVehicle;

        }

        /// <summary>
        /// Does the same as the timestamped version, but with the ID supplied by the caller. A
        /// field added to one version needs adding to the other for the snapshots to stay alike.
        /// </summary>
        public static GtaVirtualVehicle ToGtaVirtualVehicle(this Vehicle VehicleToCast, long ID)
        {
            var TempGtaVirtualVehicle = new GtaVirtualVehicle();

            // The ID is stored unchecked, so zero, negative or repeated values pass through as
            // given.
            TempGtaVirtualVehicle.ID = ID;
            TempGtaVirtualVehicle.VehicleType = VehicleToCast.ClassType.ToString();
            TempGtaVirtualVehicle.VehicleName = VehicleToCast.DisplayName;
            TempGtaVirtualVehicle.ModelHash = VehicleToCast.Model.Hash;
            TempGtaVirtualVehicle.PositionX = VehicleToCast.Position.X;
            TempGtaVirtualVehicle.PositionY = VehicleToCast.Position.Y;
            TempGtaVirtualVehicle.PositionZ = VehicleToCast.Position.Z;
            TempGtaVirtualVehicle.Heading = VehicleToCast.Heading;
            TempGtaVirtualVehicle.PrimaryColor = VehicleToCast.PrimaryColor.ToString();
            TempGtaVirtualVehicle.SecondaryColor = VehicleToCast.SecondaryColor.ToString();
            TempGtaVirtualVehicle.CustomPrimaryColor = VehicleToCast.CustomPrimaryColor.ToString();
            TempGtaVirtualVehicle.CustomSecondaryColor = VehicleToCast.CustomSecondaryColor.ToString();
            TempGtaVirtualVehicle.DirtLevel = VehicleToCast.DirtLevel;
            TempGtaVirtualVehicle.Livery = VehicleToCast.Livery;
            TempGtaVirtualVehicle.BodyHealth = Function.Call<float>(Hash._GET_VEHICLE_BODY_HEALTH_2, VehicleToCast);
            TempGtaVirtualVehicle.LockStatus = VehicleToCast.LockStatus.ToString();
            TempGtaVirtualVehicle.NumberPlate = VehicleToCast.NumberPlate;
            TempGtaVirtualVehicle.NumberPlateType = VehicleToCast.NumberPlateType.ToString();
            TempGtaVirtualVehicle.PearlescentColor = VehicleToCast.PearlescentColor.ToString();
            TempGtaVirtualVehicle.RimColor = VehicleToCast.RimColor.ToString();
            TempGtaVirtualVehicle.RoofState = VehicleToCast.RoofState.ToString();
            TempGtaVirtualVehicle.TireSmokeColor = VehicleToCast.TireSmokeColor.ToString();
            TempGtaVirtualVehicle.WheelType = VehicleToCast.WheelType.ToString();
            TempGtaVirtualVehicle.WindowTint = VehicleToCast.WindowTint.ToString();
            TempGtaVirtualVehicle.NeonLightsColor = VehicleToCast.NeonLightsColor.ToString();

            foreach (VehicleNeonLight Pos in Enum.GetValues(typeof(VehicleNeonLight)))
            {
                if (VehicleToCast.IsNeonLightsOn(Pos))
                {
                    TempGtaVirtualVehicle.NeonLightsPos.Add(Pos);
                }
            }

            if (VehicleToCast.IsToggleModOn(VehicleToggleMod.Turbo))
            {
                TempGtaVirtualVehicle.ToggleMods.Add(VehicleToggleMod.Turbo);
            }
            if (VehicleToCast.IsToggleModOn(VehicleToggleMod.XenonHeadlights))
            {
                TempGtaVirtualVehicle.ToggleMods.Add(VehicleToggleMod.XenonHeadlights);
            }
            if (VehicleToCast.IsToggleModOn(VehicleToggleMod.TireSmoke))
            {
                TempGtaVirtualVehicle.ToggleMods.Add(VehicleToggleMod.TireSmoke);
            }

            foreach (VehicleMod Mod in Enum.GetValues(typeof(VehicleMod)))
            {
                TempGtaVirtualVehicle.RegisteredModsValues.Add($"{Mod}={VehicleToCast.GetMod(Mod)}");
            }

            return TempGtaVirtualVehicle;

        }

        /// <summary>
        /// Fills only the fields used to recognise a vehicle. ID and position stay 0, the other
        /// strings stay null and the lists stay empty.
        /// </summary>
        public static GtaVirtualVehicle ToGtaVirtualVehicleForCompare(this Vehicle VehicleToCast)
        {
            var TempGtaVirtualVehicle = new GtaVirtualVehicle();

            TempGtaVirtualVehicle.VehicleType = VehicleToCast.ClassType.ToString();
            TempGtaVirtualVehicle.VehicleName = VehicleToCast.DisplayName;
            TempGtaVirtualVehicle.ModelHash = VehicleToCast.Model.Hash;
            TempGtaVirtualVehicle.PrimaryColor = VehicleToCast.PrimaryColor.ToString();
            TempGtaVirtualVehicle.SecondaryColor = VehicleToCast.SecondaryColor.ToString();
            // The plate text is copied as returned, with any padding or case kept, so a match
            // against it compares the exact string.
            TempGtaVirtualVehicle.NumberPlate = VehicleToCast.NumberPlate;

            return TempGtaVirtualVehicle;

        }

    }

}
