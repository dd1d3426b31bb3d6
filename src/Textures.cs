/*
 * Static holders for sprite sheets and layered character sprites read by drawing code elsewhere;
 * as static references they stay null until assigned, so drawing must wait until loading has run.
 */
using MaximinusDataTypes;
using Maximinus;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    /// <summary>
    /// The textures shared by several parts, filled by ContentLoad.
    /// </summary>
    public static class Textures
    {
        /// <summary>
        /// Tools and UI boxes take their icon and fill regions from this sheet by name through
        /// SourceRectangle, and draw from its Texture.
        /// </summary>
        public static SpriteSheet Sheet;
        public static SpriteSheet Sheet2;

        public static class Sprites
        {
            public static TextureLayered MainActivatePickAxle, IntroMinerActivatePickAxle, MainRun, MainJump, MainIdle, IntroMinerIdle,
                MainCrush, IntroMinerCrush, MainDrowning, MainDrowned, MainBurnt, LegsRun, LegsIdle, LegsSwim, BloodSide, BloodSplash,
                WaterSplash, Tie, ZombieIdle, ZombieRun, ZombieLegsIdle, ZombieLegsRun, ZombieJump, ZombieCrush, ZombieBurnt,
                MainZombiefication, ZombieRedTieIdle, ZombieRedTieRun, ZombieRedTieJump, ZombieRedTieCrush;
            public static Texture2D TitleLabelZombie;
        }
    }
}
