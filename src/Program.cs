/*
 * Starts the game: builds MainPRG, runs its loop, then disposes it.
 */
namespace AkaneTheKunoichi
{
    public static class Program
    {
        public static void Main()
        {
            using (MainPRG game = new MainPRG()) game.Run();
        }
    }
}
