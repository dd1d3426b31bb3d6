/*
 * Entry point: creates the Main game, runs it, then disposes it.
 */
namespace Boulder
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Main game = new Main())
            {
                game.Run();
            }
        }
    }
}
