using Steamworks;

namespace AkaneTheKunoichi {
    /// <summary>
    /// The game's link to Steam: started with the game, pumped each frame, shut down on exit.
    /// Trophy n is the achievement "TROPHY_n".
    /// </summary>
    public class SteamWrapper {
        public SteamWrapper() {
            SteamClient.Init();
        }

        public void Update() {
            SteamClient.RunCallbacks();
        }

        public void SetAchievementByID(int trophyIndex) {
            SteamClient.SetAchievement("TROPHY_" + trophyIndex);
        }

        public void Shutdown() {
            SteamClient.Shutdown();
        }
    }
}
