using Maximinus;

namespace Boulder
{
    /// <summary>
    /// Shared game state that every part reads: the player, the input and the gameplay switch.
    /// </summary>
    public static class Statics
    {
        public static Character mainChar;
        public static Input input;
        public static bool ShowMoney = true;
        public const int MapCellSize = 40;

        /// <summary>
        /// The two sides a sliding item tries, first along its own direction, then against it.
        /// </summary>
        public static readonly int[] Sides = { 1, -1 };

        public static class Paths
        {
            public const string Sprites = "Sprites/";
            public const string TexChars = "Characters/";
            public const string TexTools = "Tools/";
            public const string Levels = "Levels/";
        }

        /// <summary>
        /// The world moves only inside a loaded level with nothing over it: no menu, map, shop,
        /// tool list or exit-locator panel, and no rotation of the world under way.
        /// </summary>
        public static bool UpdateGameplay
        {
            get
            {
                return Level.Instance != null && Level.Instance.Loaded
                    && Menus.UpdateGameplay
                    && !Map.Instance.Shown && Map.Instance.Transition == 0
                    && !Shop.Instance.Shown && Shop.Instance.Transition == 0
                    && GUI.ToolList.Instance.UpdateGameplay
                    && ExitLocator.UpdateGameplay
                    && WorldRotator.LaunchRatio >= 1;
            }
        }
    }
}
