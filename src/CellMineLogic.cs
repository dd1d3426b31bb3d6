using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;
using Maximinus;

namespace Boulder
{
    /// <summary>
    /// What happens when a cell is mined, besides the cell becoming empty: the player is paid the
    /// value of its mineral, and a short burst of chips flies out of the cell.
    /// </summary>
    public class CellMineLogic
    {
        public static CellMineLogic Instance = null;

        #region CONSTANTS
        /// <summary>
        /// Bursts are kept in a ring: a new one replaces the oldest, which is long finished by
        /// then even when a TNT blast mines a dozen cells at once.
        /// </summary>
        private const int MaxBursts = 32;
        private const int ChipsPerBurst = 8;
        private const double BurstSeconds = 0.4;
        /// <summary>
        /// Pixels a chip travels outward, and how far it has dropped by the end of the burst.
        /// </summary>
        private const float ChipDistance = 28f;
        private const float ChipDrop = 16f;
        #endregion

        #region MEMBERS
        private struct Burst
        {
            public Vector2 WorldCentre;
            public double StartSeconds;
            public Color Color;
            /// <summary>
            /// Turns the star of chips so that successive bursts do not look the same.
            /// </summary>
            public float Angle;
        }

        private readonly Burst[] bursts = new Burst[MaxBursts];
        private int nextBurst;
        /// <summary>
        /// Mining happens on the main thread (the pickaxe) and in explosions; the lock keeps a
        /// burst from being drawn half-written.
        /// </summary>
        private readonly object burstsLock = new object();

        private readonly Rectangle chipRect;
        #endregion

        public CellMineLogic()
        {
            Instance = this;
            chipRect = Textures.Sheet.SourceRectangle("mineChip");
            for (int i = 0; i < MaxBursts; i++)
            {
                // Marks every slot as long finished.
                bursts[i].StartSeconds = double.MinValue;
            }
        }

        #region VALUES
        /// <summary>
        /// Money paid for mining a cell of this base type: soil and everything that is not a
        /// mineral pay nothing, coal little, gold more, diamonds most, the rarer colours more.
        /// </summary>
        public static int MineralValue(BaseType type)
        {
            switch (type)
            {
                case BaseType.Coal: return 10;
                case BaseType.Gold: return 50;
                case BaseType.DiamondGreen: return 100;
                case BaseType.DiamondRed: return 150;
                case BaseType.DiamondBlue: return 250;
                case BaseType.DiamondViolet: return 400;
                default: return 0;
            }
        }

        /// <summary>
        /// Colour of the chips: the colour of the mined material, as the map shows it, lightened
        /// so that chips flying over the same material still show.
        /// </summary>
        private static Color ChipColor(BaseType type)
        {
            return Color.Lerp(MaterialColor(type), Color.White, 0.35f);
        }

        private static Color MaterialColor(BaseType type)
        {
            switch (type)
            {
                case BaseType.Coal: return ColorCode.Coal;
                case BaseType.Gold: return ColorCode.Gold;
                case BaseType.DiamondGreen: return ColorCode.Diam1;
                case BaseType.DiamondRed: return ColorCode.Diam2;
                case BaseType.DiamondBlue: return ColorCode.Diam3;
                case BaseType.DiamondViolet: return ColorCode.Diam4;
                case BaseType.Grass: return new Color(76, 154, 42);
                default: return ColorCode.Soil;
            }
        }
        #endregion

        /// <summary>
        /// Called by Level.MineCell before the cell is emptied, so its base type is still the
        /// mined material.
        /// </summary>
        public void NewCellMined(Point pos, bool giveCash, bool addParticles)
        {
            BaseType type = Level.Instance.GetCell(pos).BaseType;

            // In the intro a mined cell keeps its material (Level.MineCell), so the miners there
            // would be paid again on every swing: nothing is earned in the intro.
            if (giveCash && !Level.IsIntro)
            {
                int value = MineralValue(type);
                if (value > 0)
                {
                    Statics.mainChar.Money += value;
                    AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Cash, Statics.mainChar);
                }
            }

            if (addParticles)
            {
                lock (burstsLock)
                {
                    bursts[nextBurst].WorldCentre = CameraBoulder.Instance.LevelPosToWorldPos(pos) + Vector2.One * Statics.MapCellSize / 2f;
                    bursts[nextBurst].StartSeconds = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
                    bursts[nextBurst].Color = ChipColor(type);
                    bursts[nextBurst].Angle = Utils.RandomRatio * MathHelper.TwoPi;
                    nextBurst = (nextBurst + 1) % MaxBursts;
                }
            }
        }

        #region DRAW
        /// <summary>
        /// Drawn after the level cells, so the chips fly over the neighbouring soil.
        /// </summary>
        public void Draw()
        {
            double now = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
            Vector2 chipOrigin = new Vector2(chipRect.Width / 2f, chipRect.Height / 2f);

            lock (burstsLock)
            {
                for (int i = 0; i < MaxBursts; i++)
                {
                    double elapsed = now - bursts[i].StartSeconds;
                    if (elapsed < 0 || elapsed >= BurstSeconds) continue;

                    float t = (float)(elapsed / BurstSeconds);
                    // Chips leave fast and slow down, while falling faster and faster, and fade
                    // and shrink to nothing at the end.
                    float outward = ChipDistance * (1f - (1f - t) * (1f - t));
                    Vector2 centre = CameraBoulder.Instance.WorldToScreenPos(bursts[i].WorldCentre) + Vector2.UnitY * ChipDrop * t * t;
                    Color color = bursts[i].Color * (1f - t);
                    float scale = 1f - 0.5f * t;

                    for (int chip = 0; chip < ChipsPerBurst; chip++)
                    {
                        float angle = bursts[i].Angle + chip * MathHelper.TwoPi / ChipsPerBurst;
                        Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                        MaximinusGame.Draw2D.SpriteBatch.Draw(
                            Textures.Sheet.Texture,
                            Drawing2D.RoundFloatPos(centre + dir * outward),
                            chipRect,
                            color,
                            angle,
                            chipOrigin,
                            scale,
                            SpriteEffects.None,
                            0
                        );
                    }
                }
            }
        }
        #endregion
    }
}
