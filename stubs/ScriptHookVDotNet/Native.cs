// Stand-in for the game's native calls: each Hash that the script names does its work on the in-memory world.
using System;
using GTA.Math;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        /// <summary>
        /// Members here take the values 0 to 9 in this order, unlike the library, where each member
        /// holds the native's 64-bit hash; only the names match.
        /// </summary>
        GET_HASH_KEY,
        GET_ENTITY_SUBMERGED_LEVEL,
        IS_PLAYER_BEING_ARRESTED,
        IS_PLAYER_SWITCH_IN_PROGRESS,
        IS_ENTITY_AT_COORD,
        _SET_ENTITY_COORDS_2,
        _GET_VEHICLE_BODY_HEALTH_2,
        SET_ENTITY_AS_MISSION_ENTITY,
        SET_VEH_RADIO_STATION,
        SET_VEHICLE_IS_CONSIDERED_BY_PLAYER,
    }

    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            return (T)Convert.ChangeType(Invoke(hash, arguments), typeof(T));
        }

        private static float F(object[] a, int i)
        {
            return Convert.ToSingle(a[i]);
        }

        private static object Invoke(Hash hash, object[] a)
        {
            Vehicle vehicle = a.Length > 0 ? a[0] as Vehicle : null;
            switch (hash)
            {
                case Hash.GET_HASH_KEY:
                    // We hash the lower-case name one byte at a time, as the game does.
                    uint h = 0;
                    foreach (char c in ((string)a[0]).ToLowerInvariant())
                    {
                        h += c;
                        h += h << 10;
                        h ^= h >> 6;
                    }
                    h += h << 3;
                    h ^= h >> 11;
                    h += h << 15;
                    return unchecked((int)h);
                case Hash.GET_ENTITY_SUBMERGED_LEVEL:
                    return vehicle.SubmergedLevel;
                case Hash.IS_PLAYER_BEING_ARRESTED:
                    return ((Player)a[0]).IsBeingArrested;
                case Hash.IS_PLAYER_SWITCH_IN_PROGRESS:
                    return Game.IsPlayerSwitchInProgress;
                case Hash.IS_ENTITY_AT_COORD:
                    return System.Math.Abs(vehicle.Position.X - F(a, 1)) <= F(a, 4) && System.Math.Abs(vehicle.Position.Y - F(a, 2)) <= F(a, 5) && System.Math.Abs(vehicle.Position.Z - F(a, 3)) <= F(a, 6);
                case Hash._SET_ENTITY_COORDS_2:
                    vehicle.Position = new Vector3(F(a, 1), F(a, 2), F(a, 3));
                    return null;
                case Hash._GET_VEHICLE_BODY_HEALTH_2:
                    return vehicle.BodyHealth;
                case Hash.SET_ENTITY_AS_MISSION_ENTITY:
                    vehicle.IsMissionEntity = true;
                    return null;
                case Hash.SET_VEH_RADIO_STATION:
                    vehicle.RadioStation = (string)a[1];
                    return null;
                case Hash.SET_VEHICLE_IS_CONSIDERED_BY_PLAYER:
                    vehicle.IsConsideredByPlayer = (bool)a[1];
                    return null;
            }
            // Any hash not handled above throws in this stub, whereas the library passes every
            // hash on to the game.
            throw new NotSupportedException(hash.ToString());
        }
    }
}
