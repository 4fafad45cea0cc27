// A small stand-in for the Steam client library, written from this game's SteamWrapper: there is
// no Steam here, so it keeps the achievements set in memory, where a test can read them.
using System.Collections.Generic;

namespace Steamworks {
    public static class SteamClient {
        public static readonly HashSet<string> Achievements = new HashSet<string>();

        // There is no client to connect to.
        public static void Init() {
        }

        // Nothing arrives from a client that is not there.
        public static void RunCallbacks() {
        }

        public static void SetAchievement(string name) {
            Achievements.Add(name);
        }

        public static void Shutdown() {
        }
    }
}
