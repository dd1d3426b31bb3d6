using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder
{
    /// <summary>
    /// The backdrop behind the cells: what shows through dug tunnels and empty cells. It is tiled
    /// over the screen and scrolls with the camera at a slower rate, so it reads as lying behind
    /// the level.
    /// </summary>
    public class Background
    {
        public static Background Instance = null;

        /// <summary>
        /// The backdrop moves at half the speed of the cells.
        /// </summary>
        private const float Parallax = 0.5f;

        private readonly Texture2D tex;

        public Background()
        {
            Instance = this;
            tex = MaximinusGame.ContentManager.Load<Texture2D>(Statics.Paths.Sprites + "background");
        }

        /// <summary>
        /// Drawn first each frame in a level, before the cells.
        /// </summary>
        public void Draw()
        {
            Vector2 scrolled = Drawing2D.RoundFloatPos(CameraBoulder.Instance.Focus * Parallax);
            // The first tile starts at or left of / above the screen edge, then tiles cover the
            // whole screen.
            int startX = -Utils.Modulo((int)scrolled.X, tex.Width);
            int startY = -Utils.Modulo((int)scrolled.Y, tex.Height);
            Point screen = MaximinusGame.Draw2D.ScreenSizePoint;

            for (int x = startX; x < screen.X; x += tex.Width)
            {
                for (int y = startY; y < screen.Y; y += tex.Height)
                {
                    MaximinusGame.Draw2D.SpriteBatch.Draw(tex, new Vector2(x, y), Color.White);
                }
            }
        }
    }
}
