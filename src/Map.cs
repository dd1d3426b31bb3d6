/*
 * Shows a full-screen minimap overlay of the level that unrolls open and rolls closed. Opening
 * wakes a background compute thread, which paints every cell into the upper half of a texture and
 * a highlight layer into the lower half, then centres the view on the player. Update and Draw show
 * no map until that pass marks the texture ready. Input pans the square view, zooms it, or glides
 * it back to the player. Closing runs the unroll backwards before the overlay fades.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Maximinus;
using Maximinus.Threading;

#pragma warning disable CS1591

namespace Boulder
{
    /// <summary>
    /// Only one instance may exist, and the constructor publishes it through Instance.
    /// </summary>
    public class Map : ObjDrawUpdateWithTransition
    {
        public static Map Instance = null;

        private const float transitionTime = 0.2f;
        /// <summary>
        /// Side of the visible square in cells on each rebuild, before clamping.
        /// </summary>
        private const int defaultZoomWidth = 338;

        private const int zoomWidthMinimum = 40;

        private const int border = 40;

        /// <summary>
        /// Cap on zoomWidth while zombies are enabled.
        /// </summary>
        private const int zoomMaxWithZombies = 169;

        #region COLORS
        private static readonly Color ColBackground = new Color(32, 21, 14);
        private static readonly Color ColUnbreakable = new Color(138, 138, 138);
        private static readonly Color ColUndiscovered = Color.Black;
        private static readonly Color ColElevator = new Color(163, 163, 163);
        private static readonly Vector3 ColorVariation = Vector3.One * 0.15f / 3;
        #endregion

        /// <summary>
        /// Pixel columns of the background sprite. The first UnrollStart columns are always drawn,
        /// and the panel slides out over UnrollEnd - UnrollStart = 751 pixels.
        /// </summary>
        private static readonly int UnrollStart = 84;
        private static readonly int UnrollEnd = 835;
        private readonly Rectangle destRectBorders;

        private readonly Rectangle destRectMap;
        private readonly Rectangle TexBG;
        private readonly Rectangle TexFace;
        private readonly Rectangle TexInsideBorders;
        private readonly Rectangle TexZombieIcon;
        private readonly Vector2 originFace;

        /// <summary>
        /// Colour buffer with one entry per texel of textureTrans, in row-major order, uploaded in
        /// one SetData call.
        /// </summary>
        private Microsoft.Xna.Framework.Color[] colors;
        private List<Vector2> zombieScreenPositions = new List<Vector2>();

        /// <summary>
        /// Written by the compute thread and read by Update and Draw to hold back the map until a
        /// rebuild finishes.
        /// </summary>
        private bool textureReady;
        private System.Threading.AutoResetEvent computeEvent;
        private ManagedThread computeThread;
        private Texture2D textureTrans;
        private Rectangle texSrcRect;
        /// <summary>
        /// Centre of the visible square in map cells. texSrcRect is always derived from it by
        /// UpdateFocus.
        /// </summary>
        private Microsoft.Xna.Framework.Point focus;
        /// <summary>
        /// Player cell captured at rebuild time. The face stays there until the next rebuild.
        /// </summary>
        private Microsoft.Xna.Framework.Point playerPos;
        private Microsoft.Xna.Framework.Point transitionStart, transitionEnd;
        /// <summary>
        /// zoomWidth is the side of the visible square in cells. zoomWidthMaximum is reset on each
        /// rebuild to the smaller map dimension.
        /// </summary>
        private int zoomWidth, zoomWidthMaximum;
        private Timer focusOnPlayerTimer;
        private Microsoft.Xna.Framework.Graphics.SpriteEffects flip;

        /// <summary>
        /// Second transition that drives the sliding panel. Update shows it only after the main
        /// fade has completed.
        /// </summary>
        private ObjDrawUpdateWithTransition TransitionUnroll;
        /// <summary>
        /// Set when the player closes the map. Update then hides the overlay once the unroll has
        /// run back to 0.
        /// </summary>
        private bool discarded;

        /// <summary>
        /// Left and Right gravity swap the axes, matching Cell.RealPosInLevel, so map coordinates
        /// follow the rotated level.
        /// </summary>
        private Point MapSize
        {
            get
            {
                if (Level.Instance.DynamicGrav == Level.DynamicGravity.Left || Level.Instance.DynamicGrav == Level.DynamicGravity.Right)
                    return new Point(Level.Instance.DataSize.Y, Level.Instance.DataSize.X);
                return Level.Instance.DataSize;
            }
        }

        public Map()
            : base(transitionTime, false, true, false) //fadetoblack time
        {
            if (Instance != null) throw new Exception("only one instance supported");
            Instance = this;
            textureReady = false;
            computeEvent = new System.Threading.AutoResetEvent(false);
            // The compute task blocks on computeEvent between rebuilds, so it runs only when
            // OnShown signals it.
            computeThread = new ManagedThread(3);
            computeThread.AddTask(new ThreadTask(computeCallback));

            TexBG = Textures.Sheet.SourceRectangle("mapBG");
            TexFace = Textures.Sheet.SourceRectangle("face");
            TexInsideBorders = Textures.Sheet.SourceRectangle("mapTextureBorders");
            if (Main.V2Zombies)
            {
                TexZombieIcon = Textures.Sheet.SourceRectangle("zombieMapIcon");
            }

            originFace = new Vector2(TexFace.Width / 2, TexFace.Height / 2).RoundFloatPos();
            destRectBorders = new Rectangle(
                MaximinusGame.Draw2D.ScreenSizePoint.X / 2 - TexBG.Width / 2,
                MaximinusGame.Draw2D.ScreenSizePoint.Y / 2 - TexBG.Height / 2,
                TexBG.Width,
                TexBG.Height);
            // A square with side Height - 80, placed 127 by 55 pixels inside the background
            // sprite's screen rectangle.
            destRectMap = new Rectangle(
                destRectBorders.X + 127,
                destRectBorders.Y + 55,
                destRectBorders.Height - 80,
                destRectBorders.Height - 80);

            texSrcRect = Rectangle.Empty;

            focusOnPlayerTimer = new Timer();

            // The unroll takes half a second.
            TransitionUnroll = new ObjDrawUpdateWithTransition(500 / 1000f, false, true, false);
        }

        protected override void OnShown()
        {
            // Wakes the compute thread to rebuild the map texture each time the map is opened.
            // The old texture is not drawn while it is rebuilt.
            textureReady = false;
            computeEvent.Set();
            discarded = false;
        }

        /// <summary>
        /// Loops forever, repainting every cell once per signal. The upper layer uses index Y *
        /// Width + X. The view settings are reset at the end, so each opening starts at the default
        /// zoom centred on the player.
        /// </summary>
        private void computeCallback()
        {
            while (true)
            {
                computeEvent.WaitOne();
                Maximinus.Utils.RandomReset();
                textureReady = false;
                
                for (int X = 0; X < MapSize.X; X++)
                {
                    for (int Y = 0; Y < MapSize.Y; Y++)
                    {
                        int index = Y * textureTrans.Width + X;
                        Cell c = Level.Instance.GetCell(X, Y);
                        // Colour priority is: black if unseen, then the base colour, and if that
                        // is transparent the solid, then the first liquid, then the varied
                        // background colour.
                        if (c.Discovered == 0)
                        {
                            colors[index] = ColUndiscovered;
                        }
                        else
                        {
                            colors[index] = BaseColor(c.BaseType);
                            if (colors[index] == Color.Transparent)
                            {
                                colors[index] = SolidColor(c.SolidIndex);
                                if (colors[index] == Color.Transparent && c.NbLiquids > 0)
                                {
                                    colors[index] = LiquidColor(c.LiquidIndexes);
                                }
                                if (colors[index] == Color.Transparent)
                                {
                                    colors[index] = ColBackground.ColorVariationOf(ColorVariation / 2);
                                }
                            }
                            if (c.Discovered < 1)
                            {
                                // Partial discovery fades from black. For example, Discovered 0.25
                                // gives a colour a quarter of the way from black to the cell
                                // colour.
                                colors[index] = Maximinus.Utils.LerpColor(ColUndiscovered, colors[index], c.Discovered);
                            }
                        }

                        //zombi map
                        int zIndex = index + textureTrans.Width * MapSize.Y;
                        // The lower layer starts MapSize.Y rows down, and Draw reads it at the
                        // same offset. A discovered cell whose base is not Empty, Unbreakable,
                        // Soil or Elevator, such as gold, diamonds or coal, gets white scaled by
                        // Discovered. Every other cell stays transparent.
                        colors[zIndex] = c.Discovered == 0 ||
                            c.BaseType == BoulderDataTypes.BaseType.Empty ||
                            c.BaseType == BoulderDataTypes.BaseType.Unbreakable ||
                            c.BaseType == BoulderDataTypes.BaseType.Soil ||
                            c.BaseType == BoulderDataTypes.BaseType.Elevator
                            ? Color.Transparent
                            : Color.White * c.Discovered;
                    }
                }

                textureTrans.SetData<Microsoft.Xna.Framework.Color>(colors);
                // For a 400x300 map the maximum is 300. The default 338 is then clamped to 300, or
                // to 169 with zombies.
                zoomWidthMaximum = Math.Min(MapSize.X, MapSize.Y);
                zoomWidth = defaultZoomWidth;
                UpdateZoom(false);

                focus = CameraBoulder.Instance.WorldPosToLevelPos(Statics.mainChar.Position.Vec2ToPoint());
                playerPos = focus;
                // The face sprite mirrors the character's current facing.
                flip = Statics.mainChar.VeloSens ? SpriteEffects.FlipHorizontally :
                    SpriteEffects.None;
                UpdateFocus();

                textureReady = true;
            }
        }

        /// <summary>
        /// Allocates a square w wide and 2w tall, where w is the larger map dimension, so either
        /// gravity orientation fits, with the highlight layer below. For a 200x120 map this is
        /// 200x400. It must run before the map is first shown, because the compute thread writes
        /// into both the texture and the buffer.
        /// </summary>
        public void LevelChanged()
        {
            int w = Math.Max(MapSize.X, MapSize.Y);
            if (textureTrans != null) textureTrans.Dispose();
            textureTrans = new Texture2D(MaximinusGame.Draw2D.Device, w, w * 2); //1 for gound objects, 1 for zombies
            colors = new Microsoft.Xna.Framework.Color[textureTrans.Width * textureTrans.Height];
        }

        #region colors
        /// <summary>
        /// Empty and any unlisted type give transparent, which computeCallback treats as a cue to
        /// try the solid, then liquid, then background.
        /// </summary>
        public static Color BaseColor(BoulderDataTypes.BaseType baseType)
        {
            switch (baseType)
            {
                case BoulderDataTypes.BaseType.Empty:
                    return Color.Transparent;
                case BoulderDataTypes.BaseType.Soil:
                    return BoulderDataTypes.ColorCode.Soil.ColorVariationOf(ColorVariation);
                case BoulderDataTypes.BaseType.Unbreakable:
                    return ColUnbreakable.ColorVariationOf(ColorVariation / 2);
                case BoulderDataTypes.BaseType.Gold:
                    return BoulderDataTypes.ColorCode.Gold.ColorVariationOf(ColorVariation * 1.5f);
                case BoulderDataTypes.BaseType.DiamondGreen:
                    return BoulderDataTypes.ColorCode.Diam1.ColorVariationOf(ColorVariation);
                case BoulderDataTypes.BaseType.DiamondRed:
                    return BoulderDataTypes.ColorCode.Diam2.ColorVariationOf(ColorVariation);
                case BoulderDataTypes.BaseType.DiamondBlue:
                    return BoulderDataTypes.ColorCode.Diam3.ColorVariationOf(ColorVariation);
                case BoulderDataTypes.BaseType.DiamondViolet:
                    return BoulderDataTypes.ColorCode.Diam4.ColorVariationOf(ColorVariation);
                case BoulderDataTypes.BaseType.Coal:
                    return BoulderDataTypes.ColorCode.Coal.ColorVariationOf(ColorVariation);
                case BoulderDataTypes.BaseType.Elevator:
                    return ColElevator.ColorVariationOf(ColorVariation);
                default:
                    return BaseColor(BoulderDataTypes.BaseType.Empty);
            }
        }

        private static Color SolidColor(int solidIndex)
        {
            if (solidIndex == -1)
            {
                return Color.Transparent;
            }
            return DynamicItem.items[solidIndex].MapColor.ColorVariationOf(ColorVariation / 2);
        }

        /// <summary>
        /// The first occupied sub-cell in X-then-Y order decides the colour, taken plain without
        /// variation.
        /// </summary>
        private static Color LiquidColor(int[,] liquidIndexes)
        {
            for (int X = 0; X < 2; X++)
            {
                for (int Y = 0; Y < 2; Y++)
                {
                    int i = liquidIndexes[X, Y];
                    if (i != -1)
                    {
                        return DynamicItem.items[i].color;
                    }
                }
            }
            return Color.Transparent;
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            // Nothing advances, including the open and close transitions, until a level is loaded.
            if (Level.Instance == null || !Level.Instance.Loaded) return;

            base.Update(gameTime);

            // While the glide to the player runs, focus is interpolated each frame.
            // UpdateZoom(true) shrinks the view so the square stays inside the map around the
            // moving focus.
            if (focusOnPlayerTimer.Started)
            {
                float ratio = (float)focusOnPlayerTimer.ElapsedRatio(gameTime);
                focus = Maximinus.Utils.LerpPoint(transitionStart, transitionEnd, ratio);
                UpdateZoom(true);
                if (ratio >= 1) focusOnPlayerTimer.Stop();
            }

            // The panel unrolls only once the texture is ready and the fade is complete. Closing
            // rolls it back first, and Shown is cleared only when it reaches 0.
            TransitionUnroll.Shown = textureReady && Transition == 1f && !discarded;
            if (discarded && TransitionUnroll.Transition == 0f)
            {
                Shown = false;
            }
        }

        /// <summary>
        /// Keeps the visible square inside the map, then places texSrcRect on it. With width 120 on
        /// a 200-wide map, focus.X is held within 60 to 140, so a focus of 10 becomes 60 and
        /// texSrcRect.X becomes 0.
        /// </summary>
        private void UpdateFocus()
        {
            //clampFocus
            focus.X = Math.Max(focus.X, texSrcRect.Width / 2);
            focus.X = Math.Min(focus.X, MapSize.X - texSrcRect.Width / 2);
            focus.Y = Math.Max(focus.Y, texSrcRect.Height / 2);
            focus.Y = Math.Min(focus.Y, MapSize.Y - texSrcRect.Height / 2);
            texSrcRect.X = focus.X - texSrcRect.Width / 2;
            texSrcRect.Y = focus.Y - texSrcRect.Height / 2;
        }

        /// <summary>
        /// When jumping, the width is limited to twice the distance from focus to the nearest edge.
        /// For a focus of (30, 80) on a 200x120 map that is min(60, 160, 340, 80) = 60. The minimum
        /// of 40, the map maximum and the zombie cap then apply, and UpdateFocus recentres if the
        /// minimum forced the square past an edge.
        /// </summary>
        private void UpdateZoom(bool isJumpFromPreviousFocusPosition)
        {
            if (isJumpFromPreviousFocusPosition)
            {
                //clamp zoomwidth
                int maxZoomPossible = Math.Min(focus.X * 2, focus.Y * 2);
                maxZoomPossible = Math.Min(maxZoomPossible, (MapSize.X - focus.X) * 2);
                maxZoomPossible = Math.Min(maxZoomPossible, (MapSize.Y - focus.Y) * 2);
                zoomWidth = Math.Min(zoomWidth, maxZoomPossible);
            }
            zoomWidth = Math.Max(zoomWidth, zoomWidthMinimum);
            zoomWidth = Math.Min(zoomWidth, zoomWidthMaximum);
            if (Main.V2Zombies)
            {
                zoomWidth = Math.Min(zoomWidth, zoomMaxWithZombies);
            }
            texSrcRect.Width = zoomWidth;
            texSrcRect.Height = texSrcRect.Width;
            UpdateFocus();
        }

        public void HandleInput(Vector2 stick, Vector2 triggers)
        {
            if (stick != Vector2.Zero && MaximinusGame.CurrentFrame % 2 == 0)
            {
                // Pan speed scales with zoom. At maximum zoom the ratio is 1 - 0.2 = 0.8, so
                // Lerp(1, 8, 0.8) = 6.6, truncated to 6 cells per move. Panning is applied only on
                // even frames.
                int speed = (int)MathHelper.Lerp(1, 8, Maximinus.Utils.clampRatio(-.2f + (float)(zoomWidth - zoomWidthMinimum) / (zoomWidthMaximum - zoomWidthMinimum)));
                // Stick values under 0.2 in magnitude count as zero. Stick Y is subtracted because
                // map Y grows downward.
                focus.X += speed *
                    (Math.Abs(stick.X) < .2f ? 0 : Math.Sign(stick.X));
                focus.Y -= speed *
                    (Math.Abs(stick.Y) < .2f ? 0 : Math.Sign(stick.Y));
                UpdateFocus();
            }
            if (triggers != Vector2.Zero)
            {
                // The X trigger widens the view by 2 cells per call, and the Y trigger narrows it.
                zoomWidth += 2 * Math.Sign(triggers.X);
                zoomWidth -= 2 * Math.Sign(triggers.Y);
                UpdateZoom(false);
            }
        }

        public void HandleInput(Microsoft.Xna.Framework.Input.Buttons b)
        {
            // Buttons are ignored while the glide to the player runs.
            if (focusOnPlayerTimer.Started) return;

            if (Shown)
            {
                switch (b)
                {
                    case Buttons.LeftShoulder:
                    case Buttons.B:
                        discarded = true;
                        break;
                    case Buttons.A:
                        transitionEnd = CameraBoulder.Instance.WorldPosToLevelPos(Statics.mainChar.Position.Vec2ToPoint());
                        if (focus != transitionEnd)
                        {
                            transitionStart = focus;
                            float distance = Microsoft.Xna.Framework.Vector2.Distance(transitionStart.PointToVec2(), transitionEnd.PointToVec2());
                            distance = (int)distance;
                            // The glide lasts the truncated distance divided by 150 seconds, so 75
                            // cells take 0.5 s.
                            focusOnPlayerTimer.Reset(MaximinusGame.gameTime, distance / 150f);
                        }
                        break;
                }
            }
            else
            {
                switch (b)
                {
                    case Buttons.LeftShoulder:
                        if (Statics.UpdateGameplay)
                        {
                            // The map opens only while gameplay is updating.
                            Shown = true;
                        }
                        break;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Transition > 0)
            {
                // Darkens the screen up to 60% and draws the fixed left strip of the background.
                MaximinusGame.Draw2D.FullScreenOverlay(Color.Black * Transition * .6f);
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                    new Rectangle(destRectBorders.X, destRectBorders.Y, UnrollStart, destRectBorders.Height),
                    new Rectangle(TexBG.X, TexBG.Y, UnrollStart, TexBG.Height),
                    Color.White * Transition);
                // At unroll 0, unrollWidth is 0 and greyWidth is Width - 835, so only the sprite's
                // right end shows beside the strip. At unroll 1 they are 751 and Width - 84,
                // showing the whole sprite.
                int unrollWidth = (int)((UnrollEnd - UnrollStart) * MathHelper.SmoothStep(0, 1, TransitionUnroll.Transition));
                int greyWidth = destRectBorders.Width - UnrollEnd + unrollWidth;
                Rectangle rect = new Rectangle(destRectBorders.X + UnrollStart, destRectBorders.Y, greyWidth, destRectBorders.Height);
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, rect,
                    new Rectangle(TexBG.X + TexBG.Width - greyWidth, TexBG.Y, greyWidth, TexBG.Height),
                    Color.White * Transition);

                int mapAreaLeft = destRectBorders.X + UnrollStart;
                if (!textureReady) return;

                Color tint = Color.White;

                Rectangle rm = destRectMap;
                // Shifts the map left by 751 - unrollWidth pixels, so it slides in with the panel.
                // Anything left of mapAreaLeft is trimmed away.
                rm.X -= (UnrollEnd - UnrollStart - unrollWidth);
                if (rm.X + rm.Width > mapAreaLeft)
                {
                    int cutHidden = mapAreaLeft - rm.X;
                    if (cutHidden > 0)
                    {
                        rm.X += cutHidden;
                        rm.Width -= cutHidden;
                    }
                    else { cutHidden = 0; }
                    // Crops the source from its right side in proportion to the visible width, so
                    // the map looks pulled out rather than squeezed.
                    float ratioMapUnroll = (float)rm.Width / destRectMap.Width;
                    int mapSrcWidth = (int)(texSrcRect.Width * ratioMapUnroll);
                    MaximinusGame.Draw2D.SpriteBatch.Draw(textureTrans, rm,
                        new Rectangle(texSrcRect.X + texSrcRect.Width - mapSrcWidth, texSrcRect.Y, mapSrcWidth, texSrcRect.Height), tint);
                }

                // The highlight layer is drawn only when the unroll is complete, at a pulsing
                // alpha of at most half.
                if (TransitionUnroll.Transition == 1)
                {
                    MaximinusGame.Draw2D.SpriteBatch.Draw(textureTrans, destRectMap,
                        new Rectangle(texSrcRect.X, texSrcRect.Y + MapSize.Y, texSrcRect.Width, texSrcRect.Height),
                        Color.White * MaximinusGame.PulsingRatioSmooth(gameTime, 1) * .5f);
                }

                Rectangle rb = destRectBorders;
                rb.X -= (UnrollEnd - UnrollStart - unrollWidth);
                int hiddenLeftBorder = mapAreaLeft - rb.X;
                if (hiddenLeftBorder > 0)
                {
                    rb.X += hiddenLeftBorder;
                    rb.Width -= hiddenLeftBorder;
                }
                else { hiddenLeftBorder = 0; }
                float ratioBorderUnroll = (float)rb.Width / destRectBorders.Width;
                int finalBorderWidth = (int)(TexInsideBorders.Width * ratioBorderUnroll);
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, rb,
                    new Rectangle(TexInsideBorders.X + TexInsideBorders.Width - finalBorderWidth, TexInsideBorders.Y, finalBorderWidth, TexInsideBorders.Height), tint);

                // Icon scale is 1 plus half the pulsing ratio, shared by the zombie icons and the
                // face.
                float iconScale = 1 + .5f * MaximinusGame.PulsingRatioSmooth(gameTime, 1);

                if (Main.V2Zombies)
                {
                    zombieScreenPositions.Clear();
                    // The visible window in map cells. Each cell's icon goes at its centre, hence
                    // the +0.5.
                    Point tl = new Point(focus.X - texSrcRect.Width / 2, focus.Y - texSrcRect.Height / 2);
                    Point br = new Point(focus.X + texSrcRect.Width / 2, focus.Y + texSrcRect.Height / 2);
                    for (int x = tl.X; x < br.X; x++)
                    {
                        for (int y = tl.Y; y < br.Y; y++)
                        {
                            if (Level.Instance.GetCell(x, y).AnyZombieAlive(true))
                            {
                                // Each marker lands at its cell's centre within destRectMap. With
                                // a window of 100 cells, the cell at x - tl.X = 10 sits at 10.5%
                                // of the map's width.
                                zombieScreenPositions.Add(new Vector2(destRectMap.X + destRectMap.Width * (.5f + x - tl.X) / (br.X - tl.X), destRectMap.Y + destRectMap.Height * (.5f + y - tl.Y) / (br.Y - tl.Y)));
                            }
                        }
                    }

                    foreach (var v in zombieScreenPositions)
                    {
                        Vector2 v2 = v - Vector2.UnitX * (UnrollEnd - UnrollStart - unrollWidth);
                        if (v2.X > mapAreaLeft)
                        {
                            // The zombie icon is drawn around the face sprite's centre offset.
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, v2,
                                TexZombieIcon, Color.White, 0, originFace,
                                iconScale, SpriteEffects.None, 0);
                        }
                    }
                }
                #region player face

                // The face is drawn only when the captured player cell lies within half the view
                // width plus one cell of the focus.
                if (Math.Abs(playerPos.X - focus.X) < zoomWidth / 2 + 1 && Math.Abs(playerPos.Y - focus.Y) < zoomWidth / 2 + 1)
                {
                    // Each cell spans destRectMap.Width / zoomWidth pixels. At zoomWidth 100 and
                    // 500 pixels that is 5, so a player 10 cells right of focus appears 52.5
                    // pixels right of centre.
                    Vector2 dest = destRectMap.Center.PointToVec2()
                        + Vector2.UnitX * (playerPos.X - focus.X + .5f) / ((float)zoomWidth / destRectMap.Width)
                        + Vector2.UnitY * (playerPos.Y - focus.Y + .5f) / ((float)zoomWidth / destRectMap.Height);
                    dest.X -= (UnrollEnd - UnrollStart - unrollWidth);

                    if (dest.X > mapAreaLeft)
                    {
                        MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, dest,
                            TexFace, tint, 0, originFace,
                            iconScale, flip, 0);
                    }
                }
                #endregion
            }
        }
    }
}
