using System;
using Microsoft.Xna.Framework;
using Maximinus;

namespace Boulder
{
    /// <summary>
    /// The view on the level. World positions are pixels (level position x MapCellSize); screen
    /// positions are world positions shifted so that Focus sits at the centre of the screen.
    /// </summary>
    public class CameraBoulder
    {
        public static CameraBoulder Instance = null;

        /// <summary>
        /// Far outside any level, so GetCell answers the border cell for it and no real cell ever
        /// compares equal to it.
        /// </summary>
        public static readonly Point TileInvalid = new Point(-1000, -1000);

        /// <summary>
        /// Share of the remaining distance to the player covered in one 60 Hz frame: the view
        /// trails a running player by about a cell and catches up within half a second.
        /// </summary>
        private const float FollowRatioPerFrame = 0.12f;

        #region MEMBERS
        /// <summary>
        /// World point shown at the centre of the screen.
        /// </summary>
        public Vector2 Focus { get; private set; }

        /// <summary>
        /// Set when the view must not glide (a rotated world, a new level): the next Update puts
        /// Focus straight on its target, then clears it.
        /// </summary>
        public bool SkipNextTransition;

        /// <summary>
        /// The visible world rectangle, and its top-left and bottom-right pixels.
        /// </summary>
        public Rectangle FrustrumRectangle;
        public Point limitTL;
        public Point limitBR;

        /// <summary>
        /// Added to a world position to get its screen position. It is built from the rounded
        /// Focus, so cells, items and characters all move by the same whole pixels and never
        /// drift apart by a fraction.
        /// </summary>
        private Vector2 worldToScreenOffset;

        /// <summary>
        /// The level followed last frame: a new one (another level, or a restart) is jumped to
        /// instead of glided to from where the previous one was left.
        /// </summary>
        private Level followedLevel;
        #endregion

        public CameraBoulder()
        {
            Instance = this;
            Focus = MaximinusGame.Draw2D.ScreenSize / 2f;
            // The first loaded level must appear at once, not after a glide from the screen origin.
            SkipNextTransition = true;
            UpdateFrustrum();
        }

        #region UPDATE
        /// <summary>
        /// Called once per frame by Main, after the main character has moved.
        /// </summary>
        public void Update()
        {
            Level level = Level.Instance;
            if (level == null || !level.Loaded || Statics.mainChar == null)
            {
                // Nothing to follow while a level is being built; once it is loaded the view
                // jumps to the player instead of crossing the whole level from the last one.
                SkipNextTransition = true;
                return;
            }
            if (level != followedLevel)
            {
                followedLevel = level;
                SkipNextTransition = true;
            }

            Vector2 target = ClampToLevel(Statics.mainChar.Position, level);

            if (SkipNextTransition)
            {
                Focus = target;
                SkipNextTransition = false;
            }
            else
            {
                // The ratio is scaled to the frame time so the follow speed does not depend on the
                // frame rate.
                float frames = (float)MaximinusGame.gameTime.ElapsedGameTime.TotalSeconds * 60f;
                float ratio = 1f - (float)Math.Pow(1f - FollowRatioPerFrame, frames);
                Focus = Vector2.Lerp(Focus, target, ratio);
            }

            UpdateFrustrum();
        }

        /// <summary>
        /// Keeps the view inside the level on each axis where the level is larger than the
        /// screen, and centres the level on an axis where it is smaller.
        /// </summary>
        private static Vector2 ClampToLevel(Vector2 target, Level level)
        {
            // Cells are stored unrotated; under a sideways gravity the level's width and height
            // swap, as in Level.GetCell.
            Point cells = level.DataSize;
            if (level.DynamicGrav == Level.DynamicGravity.Left || level.DynamicGrav == Level.DynamicGravity.Right)
            {
                cells = new Point(cells.Y, cells.X);
            }
            Vector2 levelSize = new Vector2(cells.X, cells.Y) * Statics.MapCellSize;
            Vector2 half = MaximinusGame.Draw2D.ScreenSize / 2f;

            target.X = levelSize.X >= half.X * 2 ? MathHelper.Clamp(target.X, half.X, levelSize.X - half.X) : levelSize.X / 2f;
            target.Y = levelSize.Y >= half.Y * 2 ? MathHelper.Clamp(target.Y, half.Y, levelSize.Y - half.Y) : levelSize.Y / 2f;
            return target;
        }

        private void UpdateFrustrum()
        {
            Point screen = MaximinusGame.Draw2D.ScreenSizePoint;
            Vector2 focusRounded = Drawing2D.RoundFloatPos(Focus);
            Point topLeft = new Point((int)focusRounded.X - screen.X / 2, (int)focusRounded.Y - screen.Y / 2);

            worldToScreenOffset = new Vector2(-topLeft.X, -topLeft.Y);
            FrustrumRectangle = new Rectangle(topLeft.X, topLeft.Y, screen.X, screen.Y);
            limitTL = topLeft;
            // The last visible pixel, so converting it gives the last visible cell.
            limitBR = new Point(topLeft.X + screen.X - 1, topLeft.Y + screen.Y - 1);
        }
        #endregion

        #region CONVERSIONS
        public Vector2 LevelPosToWorldPos(Point levelPos)
        {
            return new Vector2(levelPos.X * Statics.MapCellSize, levelPos.Y * Statics.MapCellSize);
        }

        /// <summary>
        /// Floors, so a world position left of or above the level gives a negative cell (and
        /// GetCell then answers the border cell) instead of being truncated into cell 0.
        /// </summary>
        public Point WorldPosToLevelPos(Point worldPos)
        {
            return new Point(FloorDiv(worldPos.X, Statics.MapCellSize), FloorDiv(worldPos.Y, Statics.MapCellSize));
        }

        public Point WorldPosToLevelPos(Vector2 worldPos)
        {
            return new Point((int)Math.Floor(worldPos.X / Statics.MapCellSize), (int)Math.Floor(worldPos.Y / Statics.MapCellSize));
        }

        public Vector2 LevelPosToScreenPos(Point levelPos)
        {
            return LevelPosToWorldPos(levelPos) + worldToScreenOffset;
        }

        public Vector2 WorldToScreenPos(Vector2 worldPos)
        {
            return worldPos + worldToScreenOffset;
        }

        private static int FloorDiv(int value, int divisor)
        {
            int quotient = value / divisor;
            // Integer division truncates toward zero; step one down for a negative remainder.
            if (value % divisor != 0 && value < 0)
            {
                quotient--;
            }
            return quotient;
        }
        #endregion
    }
}
