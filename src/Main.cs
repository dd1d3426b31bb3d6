using System;
using System.IO;
using BoulderDataTypes;
using FontStashSharp;
using Maximinus;
using Maximinus.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    /// <summary>
    /// The game: a 1280x720 window that loads its content on a worker thread behind a loading
    /// screen, then runs the title, the menus and the levels.
    /// </summary>
    public class Main : MaximinusGame
    {
        /// <summary>
        /// The second edition: eight levels and zombies.
        /// </summary>
        public const bool V2Zombies = true;

        private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf";
        private const int FontSize = 24;
        private static readonly Point ScreenSize = new Point(1280, 720);

        /// <summary>
        /// The screen going to black before a level is loaded or left, and back after.
        /// </summary>
        public static ObjDrawUpdateWithTransition fadeToBlackChange;

        /// <summary>
        /// The load bar, shown over the black screen while a level load is pending or running;
        /// Menus starts a pending load only once it is fully shown.
        /// </summary>
        public static ObjDrawUpdateWithTransition loadBarChange;

        private readonly GraphicsDeviceManager graphics;
        private ManagedThread contentThread;

        public Main()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = ScreenSize.X;
            graphics.PreferredBackBufferHeight = ScreenSize.Y;
            fadeToBlackChange = new ObjDrawUpdateWithTransition(0.5f, false, true, false);
            loadBarChange = new ObjDrawUpdateWithTransition(0.3f, false, true, false);
        }

        protected override void LoadContent()
        {
            FontSystem fonts = new FontSystem();
            fonts.AddFont(File.ReadAllBytes(FontFile));
            Draw2D = new Drawing2D(GraphicsDevice, fonts.GetFont(FontSize), ScreenSize);

            MaximinusContentManager content = new MaximinusContentManager(Services, Path.Combine(AppContext.BaseDirectory, "Content"));
            content.AddReader<LevelData>(".txt", LevelData.Read);
            ContentManager = content;

            Statics.input = new Input();

            // Loading takes a while, so it runs beside the loop that draws the loading screen.
            contentThread = new ManagedThread(2, false);
            contentThread.AddTask(new ThreadTask(ContentLoad.Callback));
        }

        private static bool LevelLoaded
        {
            get { return Level.Instance != null && Level.Instance.Loaded; }
        }

        protected override void Update(GameTime gameTime)
        {
            if (ContentLoadFinished)
            {
                Statics.input.Update(gameTime);
                // The title waits for a pad to be claimed before it offers its menu, and comes
                // back to it whenever a menu of the title (credits, level choice, quit) closes.
                if (Statics.input.PadIndexFound && Level.Instance == null && Menus.deferredLoadAndStartLevel == -1 && !Menus.AcceptInput(out _))
                {
                    Menus.MainMenu.Enable();
                }
                AudioBoulder.Update();
                if (LevelLoaded)
                {
                    Statics.mainChar.Update(gameTime);
                    CameraBoulder.Instance.Update();
                }
                UpdateFadeAndLoadBar();
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// The bar shows once the screen is black with a level load pending or running; when the
        /// level is in, bar and black fade away, unless a menu still wants the black screen.
        /// </summary>
        private static void UpdateFadeAndLoadBar()
        {
            bool loading = Menus.deferredLoadAndStartLevel != -1 || (Level.Instance != null && !Level.Instance.Loaded);
            loadBarChange.Shown = loading && fadeToBlackChange.Transition == 1f;
            if (LevelLoaded && fadeToBlackChange.Shown && !Menus.deferredRestartLevel && !Menus.deferredMainMenu && Menus.deferredLoadAndStartLevel == -1)
            {
                fadeToBlackChange.Shown = false;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            SpriteBatch batch = Draw2D.SpriteBatch;
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);
            if (!ContentLoadFinished)
            {
                Draw2D.DrawStringWithSelectEffect("LOADING  " + ContentLoadString, new Vector2(60, ScreenSize.Y - 80), Color.Black, Color.White, 1f, 2f);
            }
            else
            {
                if (LevelLoaded)
                {
                    DrawLevel(gameTime);
                    GUI.Instance.Draw(Statics.mainChar.oxygenRemaining, Statics.mainChar.Money, Statics.mainChar.swimTransition.Shown);
                }
                Map.Instance.Draw(gameTime);
                Shop.Instance.Draw(gameTime);
                Menus.DrawAll();
                DrawFadeAndLoadBar();
            }
            base.Draw(gameTime);
            batch.End();
        }

        /// <summary>
        /// Back to front: backdrop, cells and liquids, boulders and outlines, doors, the character
        /// (whose tools hand on the persistent items below and above it), the zombies, the
        /// selected cell and the mining bursts.
        /// </summary>
        private static void DrawLevel(GameTime gameTime)
        {
            Background.Instance.Draw();
            Level.Instance.Draw_Soil_And_Liquids();
            Level.Instance.Draw_Solids_And_Outline();
            SpecialItem.Draw();
            Statics.mainChar.Draw(gameTime);
            Level.Instance.Draw_Zombies();
            Level.Instance.DrawCellSelected();
            CellMineLogic.Instance.Draw();
        }

        private static void DrawFadeAndLoadBar()
        {
            if (fadeToBlackChange.Transition > 0f)
            {
                Draw2D.FullScreenOverlay(Color.Black * fadeToBlackChange.Transition);
            }
            if (loadBarChange.Transition > 0f)
            {
                Rectangle frame = new Rectangle(ScreenSize.X / 2 - 200, ScreenSize.Y - 100, 400, 16);
                float ratio = Level.Instance != null && Menus.deferredLoadAndStartLevel == -1 ? Level.Instance.LoadRatio : 0f;
                Draw2D.SpriteBatch.Draw(Draw2D.BlankTex, frame, Color.Gray * 0.5f * loadBarChange.Transition);
                Draw2D.SpriteBatch.Draw(Draw2D.BlankTex, new Rectangle(frame.X, frame.Y, (int)(frame.Width * MathHelper.Clamp(ratio, 0f, 1f)), frame.Height), Color.White * loadBarChange.Transition);
                Draw2D.DrawStringWithSelectEffect(Menus.LevelNameStringBuilder, new Vector2(frame.X, frame.Y - 40), Color.Black * loadBarChange.Transition, Color.White * loadBarChange.Transition, 1f, 1f);
            }
        }
    }
}
