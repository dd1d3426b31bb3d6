/*
 * Holds a level's playing field as a grid of cells and drives its loading, simulation and drawing.
 * Building a Level makes it the current Instance and queues LoadCB on a load thread, which fills
 * the grid from data cached by LoadData while it holds every update-thread lock, then sets Loaded.
 * The three workers started by LoadContent then each update an interleaved set of columns around
 * the camera. Every cell lookup goes through GetCell, which turns coordinates by the current
 * gravity and returns a shared border cell off the grid. Drawing walks the visible cells for soil,
 * solids, outlines, explosion markers and deferred zombies.
 */
using System;
using Maximinus;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using BoulderDataTypes;
using Maximinus.Threading;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;
using System.Diagnostics;

namespace Boulder
{
    public class Level
    {
        /// <summary>
        /// Set by the constructor, so it is the most recently built level; IsIntro, the update
        /// workers and the static helpers all read it.
        /// </summary>
        public static Level Instance = null;
        public static readonly int NbLevels = Main.V2Zombies ? 8 : 5;

        public static bool IsIntro { get { return Instance != null && Instance.LevelNumber == -1; } }

        /// <summary>
        /// Number of update workers and the column stride in Update: worker k only touches columns
        /// whose index modulo 3 equals k, so no two workers update the same cell.
        /// </summary>
        private const int UpdateDivider = 3;

        /// <summary>
        /// Static cache of the loaded level data, shared by every Level; LoadData replaces it only
        /// when a different number is requested.
        /// </summary>
        private static LevelData levelData = null;
        public int LevelNumber { get { return levelData.number; } }

        public Point DataSize;

        public Cell StartCell;
        public Cell EndCell;
        /// <summary>
        /// Sentinel returned by GetCell for any position off the grid. Its Ending base type means
        /// outline tests treat the level edge like an Ending cell, and ExplosionTest and
        /// ExplosionAt recognise it by reference or by its (-1, -1) position.
        /// </summary>
        public static readonly Cell OutOfBorderCell = new Cell(-1, -1, new CellInfo(BaseType.Ending, SolidType.Nothing, LiquidType.Nothing));
        /// <summary>
        /// Stored in the unrotated orientation of the level data; only GetCell maps rotated
        /// coordinates into it.
        /// </summary>
        private Cell[,] Cells;

        /// <summary>
        /// Written by the load thread and polled by the update workers; it turns true only after
        /// the grid and all resets are done.
        /// </summary>
        public bool Loaded;
        public float LoadRatio;

        #region DRAWING HELPERS
        private Drawing2D Draw2D { get { return MaximinusGame.Draw2D; } }
        #endregion

        #region CONTENT / INSTANCE
        /// <summary>
        /// Per-cell start state cloned from the level data when it is loaded; LoadCB builds a fresh
        /// Cell from each entry every time the level starts.
        /// </summary>
        private static CellInfo[,] resetInfo;

        private static Vector2 outlineOrigin;
        private static Vector2 outlineOffset;

        /// <summary>
        /// Must run before any Level is built, because it calls UpdateThread.CreateAll, which
        /// creates the lock array that LoadCB enters.
        /// </summary>
        public static void LoadContent()
        {
            whiteMarker = Textures.Sheet.SourceRectangle("whiteMarker");

            outlineOrigin = Vector2.One * 22;
            outlineOffset = new Vector2(20, 20);
            
            outlineLineIndex = Textures.Sheet.GetIndex("outlineLine");
            outlineCornerIndex = Textures.Sheet.GetIndex("outlineCorner");

            cellSelectedIndex = Textures.Sheet.GetIndex("cellSelected");

            UpdateThread.CreateAll();
        }

        /// <summary>
        /// Reloads only when the requested number differs from the cached one, so restarting the
        /// same level reuses the data and its cloned reset grid. The file name is "L" plus the
        /// number padded to two digits, so 7 gives "L07", while -2 gives "LINTRO".
        /// </summary>
        public static void LoadData(int number)
        {
            if (levelData == null || levelData.number != number)
            {
                levelData = MaximinusGame.ContentManager.Load<LevelData>(Statics.Paths.Levels + "L" + (number == -2 ? "INTRO" : number.ToString("00")));
                resetInfo = levelData.Clone;
            }
        }

        /// <summary>
        /// Returns levelRealNumber minus NbLevels; with 5 levels, real number 3 gives -2 and real
        /// number 5 gives 0.
        /// </summary>
        public static int DisplayNumber(int levelRealNumber)
        {
            return ((NbLevels) - levelRealNumber) * -1;
        }
        #endregion

        #region COLLISIONS/UTILS

        public bool TooCloseFromStartPos(Point posLevel)
        {
            return TooCloseFromStartPos(posLevel, 0);
        }
        /// <summary>
        /// Compares the point distance to the start cell against half the start area's width,
        /// truncated, plus 2 plus threshold. For a width of 7 and threshold 0 the limit is 3 + 2 =
        /// 5, and a distance of 5 still counts as too close.
        /// </summary>
        public bool TooCloseFromStartPos(Point posLevel, int threshold)
        {
            return Utils.PointDistance(posLevel, StartCell.RealPosInLevel) <= (int)( StartShopPos.StartPos.Size.X * 0.5f ) + 2 + threshold;
        }

        /// <summary>
        /// Returns -1 when the cell under the world point holds no liquid. Otherwise the point's
        /// offset from the cell's top-left world corner is divided by 20 on each axis to index
        /// LiquidIndexes, so an offset of (45, 10) reads entry [2, 0].
        /// </summary>
        public int GetLiquid(Point worldPos)
        {
            Cell cell = GetCell(CameraBoulder.Instance.WorldPosToLevelPos(worldPos));
            if (cell.NbLiquids == 0) return -1;
            Point cellTopLeftWorldPos = Utils.Vec2ToPoint(CameraBoulder.Instance.LevelPosToWorldPos(cell.RealPosInLevel));
            return cell.LiquidIndexes[(worldPos.X - cellTopLeftWorldPos.X) / 20, (worldPos.Y - cellTopLeftWorldPos.Y) / 20];
        }

        public Cell GetCell(int levelX, int levelY)
        {
            return GetCell(new Point(levelX, levelY));
        }
		
		public enum DynamicGravity
        {
            Down,
            Right,
            Up,
            Left,
        }
		
		private DynamicGravity dynamicGravity;
        public DynamicGravity DynamicGrav{ get{ return dynamicGravity; } }
		
        /// <summary>
        /// Callers pass positions in the rotated frame. Width and height swap for Left and Right
        /// before the bounds check, which keeps every mapped index inside Cells.
        /// </summary>
        public Cell GetCell(Point levelPos)
        {
            Point finalDataSize = DataSize;
            if (dynamicGravity == DynamicGravity.Left || dynamicGravity == DynamicGravity.Right)
            {
                finalDataSize = new Point(DataSize.Y, DataSize.X);
            }

            if (levelPos.X < 0 || levelPos.Y < 0 || levelPos.X >= finalDataSize.X || levelPos.Y >= finalDataSize.Y)
            {
                return OutOfBorderCell;
            }

            // Worked example with DataSize (10, 4) and gravity Right: the rotated size is (4, 10),
            // and position (1, 2) maps to Cells[2, 4 - 1 - 1], which is Cells[2, 2].
            switch (dynamicGravity)
            {
                case DynamicGravity.Down:
                // ChangeGravity wraps the enum into Down..Left, so the four cases cover every value
                // it can set. Any other value reads the grid unrotated, as Down.
                default: return Cells[levelPos.X, levelPos.Y];
                case DynamicGravity.Right: return Cells[levelPos.Y, DataSize.Y - 1 - levelPos.X];
                case DynamicGravity.Up: return Cells[DataSize.X - 1 - levelPos.X, DataSize.Y - 1 - levelPos.Y];
                case DynamicGravity.Left: return Cells[DataSize.X - 1 - levelPos.Y, levelPos.X];
            }
        }

        /// <summary>
        /// Same swap as GetCell: the grid size seen in the rotated frame, used to bound Update and
        /// passed to the characters when gravity turns.
        /// </summary>
        private Point DataSizeWithGravity
        {
            get
            {
                Point finalDataSize = DataSize;
                if (dynamicGravity == DynamicGravity.Left || dynamicGravity == DynamicGravity.Right)
                {
                    finalDataSize = new Point(DataSize.Y, DataSize.X);
                }
                return finalDataSize;
            }
        }

        public void ChangeGravity(bool sens)
        {
            // Stepping the enum by one turns gravity a quarter turn. The two checks below wrap it
            // around in both directions, so Left + 1 becomes Down and Down - 1 becomes Left. The
            // step is made on a copy, so the update threads never read a value outside Down..Left.
            DynamicGravity next = dynamicGravity + ((sens) ? 1 : -1);
            if (next < 0) { next = DynamicGravity.Left; }
            else if (next > DynamicGravity.Left) { next = DynamicGravity.Down; }
            dynamicGravity = next;

            // The character and every zombie get the turn direction and the new rotated size, so
            // they can move into the rotated frame that GetCell now uses.
            Statics.mainChar.ChangeGravity(sens, Level.Instance.DataSizeWithGravity);
            foreach (ZombieDynItem z in DynamicItem.zombieItems)
            {
                z.ChangeGravity(sens, Level.Instance.DataSizeWithGravity);
            }

            // The start and end markers are placed again after the rotation; LoadCB makes the same
            // call with true.
            StartShopPos.InsertStartAndEndPosIntoLevel(false);


            CameraBoulder.Instance.SkipNextTransition = true;
            PersistentEntities.ElevatorBuilder.End();
            PersistentEntities.ElevatorHasCatchedCharacter = false;
        }

        public void MineCell(Point pos) { MineCell(pos, true, true); }

        /// <summary>
        /// The mining sound plays only when this frame is not the TNT explosion frame, more than
        /// 0.5 seconds have passed since the last RPG explosion, and the cell lies inside the
        /// camera frustum. Mining itself always goes to CellMineLogic.
        /// </summary>
        public void MineCell(Point pos, bool giveCash, bool addParticles)
        {
            if (MaximinusGame.CurrentFrame != PersistentEntities.TntExplosionFrame)
            {
                if (MaximinusGame.gameTime.TotalGameTime.TotalSeconds - RPG.LastExplosionTime > 0.5)
                {
                    if (CameraBoulder.Instance.FrustrumRectangle.Contains(Utils.Vec2ToPoint(CameraBoulder.Instance.LevelPosToWorldPos(Level.Instance.GetCell(pos).RealPosInLevel))))
                    {
                        AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Mining, Statics.mainChar);
                    }
                }
            }
            CellMineLogic.Instance.NewCellMined(pos, giveCash, addParticles);
            // In the intro the mined cell keeps its base type; everywhere else it becomes Nothing.
            if (!Level.IsIntro) { GetCell(pos).BaseType = BaseType.Nothing; }
        }
        #endregion

        #region UPDATE
        /// <summary>
        /// Called by worker number divider with its own ID. The update area is the camera's visible
        /// area, widened by one and a half visible widths on each side and two visible heights
        /// above and below, then clamped to the rotated grid. A visible width of 20 columns
        /// therefore adds 30 columns on each side.
        /// </summary>
        public void Update(int divider)
        {
            Point limitTLpos = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitTL);
            Point limitBRpos = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitBR);
            limitBRpos.Y += 1;

            int visibleWidth = Math.Abs(limitBRpos.X - limitTLpos.X);
            int visibleHeight = Math.Abs(limitBRpos.Y - limitTLpos.Y);

            limitTLpos.X -= visibleWidth * 3 / 2;
            limitTLpos.Y -= visibleHeight * 2;
            limitBRpos.X += visibleWidth * 3 / 2;
            limitBRpos.Y += visibleHeight * 2;

            int maxX = Math.Min(DataSizeWithGravity.X - 1, limitBRpos.X);
            int maxY = Math.Min(DataSizeWithGravity.Y - 1, limitBRpos.Y);

            int startX = Math.Max(0, limitTLpos.X);
            // startX is never negative here, so the modulo is well defined. If the clamped left
            // edge is 4 and divider is 2, startX becomes 5, and the worker updates columns 5, 8,
            // 11 and so on.
            while (startX % UpdateDivider != divider)
            {
                startX++;
            }

            for (int i = startX; i <= maxX; i += UpdateDivider)
            {
                for (int j = Math.Max(0, limitTLpos.Y); j <= maxY; j++)
                {
                    GetCell(i, j).Update(divider);
                }
            }
        }

        /// <summary>
        /// One managed thread per worker ID; UpdateThread.CreateAll fills it and each worker finds
        /// its own thread by ID.
        /// </summary>
        public static ManagedThreadEveryFrame[] UpdateThreads = new ManagedThreadEveryFrame[UpdateDivider];

        public class UpdateThread
        {
            #region STATICS LOCKS
            /// <summary>
            /// One lock per worker. A worker holds its lock for a whole update pass and the sleep
            /// after it, and LoadCB takes all of them to keep every worker out while the grid is
            /// rebuilt.
            /// </summary>
            public static Object[] Locks_LevelInstance;
            #endregion

            #region MEMBERS
            public readonly int ID;
            static Stopwatch[] watch;
            #endregion

            #region LOCAL
            private ManagedThreadEveryFrame myThread { get { return Level.UpdateThreads[ID]; } }
            #endregion

            public UpdateThread(int id)
            {
                ID = id;
            }
            /// <summary>
            /// Runs forever on its worker. With no loaded level it sleeps 16 ms and polls again.
            /// Otherwise it updates under its lock and then sleeps whatever is left of a fixed time
            /// budget, floored at zero, so a slow pass runs again at once.
            /// </summary>
            public void Callback()
            {
                // The affinity is taken from the ID, so workers 0, 1 and 2 request hardware
                // threads 3, 4 and 5. It is set here, on the worker that runs this callback.
                Thread.CurrentThread.SetProcessorAffinity(new int[]{ 3 + ID });
                while (true)
                {
                    if (Level.Instance == null || !Level.Instance.Loaded)
                    {
                        Thread.Sleep(16);
                    }
                    else
                    {
                        lock (Locks_LevelInstance[ID])
                        {
                            watch[ID].Reset();
                            watch[ID].Start();

                            try
                            {
                                // Loaded is checked again under the lock, since a new level may
                                // have begun loading between the outer check and getting the lock.
                                if (MaximinusGame.ContentLoadFinished && !Menus.deferredMainMenu && Level.Instance != null && Level.Instance.Loaded && Statics.UpdateGameplay)
                                {
                                    Level.Instance.Update(ID);
                                }
                            }
                            catch (Exception e)
                            {
                                Utils.DebugOut(e.ToString());
                            }

                            double elapsedMs = watch[ID].Elapsed.TotalMilliseconds;
                            double msToWait = Math.Max(0, 16.68335039891717 - elapsedMs);

                            watch[ID].Stop();
                            Thread.Sleep(TimeSpan.FromMilliseconds(msToWait));
                        }
                    }
                }
            }
            /// <summary>
            /// Creates a lock, a stopwatch and a managed thread with one queued Callback for each
            /// of the three worker IDs. The UpdateThread objects are reachable only through those
            /// callbacks.
            /// </summary>
            public static void CreateAll()
            {
                Locks_LevelInstance = new Object[UpdateDivider];

                watch = new Stopwatch[UpdateDivider];
                for (int i = 0; i < UpdateDivider; i++)
                {
                    watch[i] = new Stopwatch();

                    Locks_LevelInstance[i] = new Object();
                    UpdateThreads[i] = new ManagedThreadEveryFrame(i + UpdateDivider);

                    UpdateThreads[i].AddTask(new ThreadTask(new UpdateThread(i).Callback));
                }
            }
        }
        #endregion

        #region COUNTERS
        public int DeathCount
        {
            get { return deathCount; }
            // The text is rebuilt and measured only when the value changes, which keeps per-frame
            // assignments cheap. The number is prefixed with seven spaces before measuring, so the
            // stored size includes that padding.
            set
            {
                if (value != deathCount)
                {
                    deathCount = value;
                    Utils.IntToString_NoAlloc(deathCount, DeathCountString);
                    DeathCountString.Insert(0, DeathCountPadding);
                    DeathCountSize = MaximinusGame.Draw2D.Font.MeasureString(DeathCountString);
                }
            }
        }
        public int KillCount
        {
            get { return killCount; }
            set
            {
                if (value != killCount)
                {
                    killCount = value;
                    Utils.IntToString_NoAlloc(killCount, KillCountString);
                    // The kill text uses the same seven-space padding as the death text.
                    KillCountString.Insert(0, DeathCountPadding);
                    KillCountSize = MaximinusGame.Draw2D.Font.MeasureString(KillCountString);
                }
            }
        }

        readonly string DeathCountPadding = "       ";
        public StringBuilder DeathCountString = new StringBuilder(10);
        public StringBuilder KillCountString = new StringBuilder(10);

        int deathCount = 0;
        int killCount = 0;

        public Vector2 DeathCountSize;
        public Vector2 KillCountSize;
        #endregion

        static ManagedThread loadThread;
		
		List<ZombieDynItem> ZombiesDeferredDraw = new List<ZombieDynItem>();

        /// <summary>
        /// The new level becomes Instance at once but stays unloaded; the grid is built later by
        /// LoadCB on the load thread, which LoadCBEnd kills when the task finishes.
        /// </summary>
        public Level()
        {
            Loaded = false;
            LoadRatio = 0;

            Instance = this;

            loadThread = new ManagedThread(1, false);
            loadThread.AddTask(new ThreadTask(new ThreadTaskDelegate(LoadCB), new TaskFinishedDelegate(LoadCBEnd)));
        }

        void LoadCBEnd(int taskId)
        {
            loadThread.KillImmediately();
        }

        /// <summary>
        /// Entering every worker lock first means no update pass can run on a half-built grid. The
        /// locks are released on this same thread at the end, and Loaded is set just before that.
        /// </summary>
        private void LoadCB()
        {
            foreach (object o in UpdateThread.Locks_LevelInstance)
            {
                Monitor.Enter(o);
            }

            // The counters are first set to -1 so that assigning 0 goes through the setters and
            // rebuilds the text even when the counts were already 0.
            deathCount = -1;
            DeathCount = 0;

            killCount = -1;
            KillCount = 0;

            // Gravity goes back to Down before any GetCell call below, so the start and end
            // lookups use the unrotated grid.
            dynamicGravity = DynamicGravity.Down;

            DataSize = levelData.dataSize;

            // Each cell and each of nine other steps adds one step to the progress, so LoadRatio
            // ends at (X*Y + 9) / (X*Y + 10). For a 100 by 50 grid that is 5009/5010, just under
            // 1, which is why Loaded rather than LoadRatio marks completion.
            float progressStep = 1f / (levelData.dataSize.X * levelData.dataSize.Y + 10);

            DynamicItem.ResetAll();
            LoadRatio += progressStep;
            Cells = new Cell[levelData.dataSize.X, levelData.dataSize.Y];

            LoadRatio += progressStep;
            Utils.RandomReset();

            for (int i = 0; i < levelData.dataSize.X; i++)
            {
                for (int j = 0; j < levelData.dataSize.Y; j++)
                {
                    Cells[i, j] = new Cell(i, j, resetInfo[i, j]);
                    LoadRatio += progressStep;
                }
            }

            StartCell = GetCell(levelData.startPos);
            EndCell = GetCell(levelData.endPos);
            LoadRatio += progressStep;

            StartShopPos.Reset();
            LoadRatio += progressStep;

            StartShopPos.InsertStartAndEndPosIntoLevel(true);
            LoadRatio += progressStep;

            Map.Instance.LevelChanged();
            LoadRatio += progressStep;

            Statics.mainChar.Reset();
            LoadRatio += progressStep;

            PersistentEntities.ResetLevel();
            LoadRatio += progressStep;

            // NEXT LEVEL keeps the money earned so far, as Character.Reset keeps the tools.
            if (!Menus.DontResetMoneyAndTools) { Statics.mainChar.Money = Trial.IsTrial ? 5000 : 0; }
            if (Menus.DontResetMoneyAndTools)
            {
                Menus.DontResetMoneyAndTools = false;
            }

            if (Level.IsIntro)
            {
                Intro.Reset();
            }

            System.GC.Collect();
            LoadRatio += progressStep;

            Loaded = true;

            foreach (object o in UpdateThread.Locks_LevelInstance)
            {
                Monitor.Exit(o);
            }
            MaximinusGame.ContentLoadString = "";
        }

        #region DRAW
        /// <summary>
        /// The top-left bound is raised by one and each loop starts one lower, so the pass covers
        /// the visible cells from the camera's top-left cell to its bottom-right cell, inclusive.
        /// </summary>
        public void Draw_Soil_And_Liquids()
        {
            MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW Soil and Liquids", Color.Purple);

            Point limitTLpos = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitTL);
            Point limitBRpos = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitBR);
            limitTLpos.X += 1;
            limitTLpos.Y += 1;

            for (int i = limitTLpos.X - 1; i <= limitBRpos.X; i++)
            {
                for (int j = limitTLpos.Y - 1; j <= limitBRpos.Y; j++)
                {
                    CellDrawer.Draw_Soil_And_Liquids(i, j);
                }
            }

            MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW Soil and Liquids");
        }

        #region OUTLINE
        /// <summary>
        /// Draws one quarter of a cell outline, either a corner piece or a straight piece, at the
        /// cell's screen position plus outlineOffset. The piece is rotated around outlineOrigin and
        /// rounded to whole pixels, and the flip chooses which quadrant it covers.
        /// </summary>
        void DrawOneQuarterEdge(Vector2 startPos, float rotation, bool isCorner, SpriteEffects flip, Color col)
        {
            Draw2D.SpriteBatch.Draw(
                Textures.Sheet.Texture,
                Drawing2D.RoundFloatPos(startPos + outlineOffset),
                Textures.Sheet.SourceRectangle(isCorner ? outlineCornerIndex : outlineLineIndex),
                col,
                rotation,
                outlineOrigin,
                1,
                flip,
                0
            );
        }

        public static Rectangle whiteMarker;

        public static int outlineCornerIndex;
        public static int outlineLineIndex;

        public static int cellSelectedIndex;

        /// <summary>
        /// The marker is skipped in the intro, while the character is dead or being zombiefied,
        /// when no cell is selected, and when the current tool inhibits direction. It is drawn at
        /// the cell's screen position plus half a cell, turning around outlineOrigin.
        /// </summary>
        public void DrawCellSelected()
        {
            if (!Level.IsIntro && 
                Statics.mainChar.Alive && 
                !Statics.mainChar.IsBeingZombiefied && 
                Statics.mainChar.CellSelected != CameraBoulder.TileInvalid && 
                !Tool.Current.InhibitDirection)
            {
                MaximinusGame.Draw2D.SpriteBatch.Draw(
                    Textures.Sheet.Texture,
                    CameraBoulder.Instance.LevelPosToScreenPos(Statics.mainChar.CellSelected) + Vector2.One * Statics.MapCellSize / 2f,
                    Textures.Sheet.SourceRectangle(cellSelectedIndex),
                    Color.White,
                    0,
                    outlineOrigin,
                    1,
                    SpriteEffects.None,
                    0
                );
            }
        }

        /// <summary>
        /// Makes one pass over the visible cells, bottom row extended by one. Nothing and Grass
        /// cells draw their solids, other base types draw outlines, and zombies found in the cells
        /// are only collected here.
        /// </summary>
        public void Draw_Solids_And_Outline()
        {
            MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW Solids and Outline", Color.Red);

            Point limitTLpos = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitTL);
            Point limitBRpos = CameraBoulder.Instance.WorldPosToLevelPos(CameraBoulder.Instance.limitBR);
            limitBRpos.Y += 1;

            float pulse = Utils.PulsingRatio(PersistentEntities.TNT.IgnitedTimer, 2.35f);
            float rpgExplosionRatio = RPG.LastExplosionRatio;

            if (Main.V2Zombies)
            {
                this.ZombiesDeferredDraw.Clear();
            }

            for (int i = limitTLpos.X; i <= limitBRpos.X; i++)
            {
                for (int j = limitTLpos.Y; j <= limitBRpos.Y; j++)
                {
                    {
                        Cell cell = GetCell(i, j);

                        BaseType cellBase = cell.BaseType;
                        if (cellBase == BaseType.Nothing || cellBase == BaseType.Grass) { CellDrawer.Draw_Solids(cell); }
                        else { Draw_Outline(cell, i, j); }

                        #region ZOMBIE V2
                        
                        if (Main.V2Zombies)
                        {
                            ZombieDynItem zombie;
                            // Zombies are gathered during the cell pass and drawn afterwards by
                            // Draw_Zombies, so they are not covered by cells drawn later in this
                            // loop.
                            if (cell.GetZombie(out zombie))
                            {
                                this.ZombiesDeferredDraw.Add(zombie);
                            }
                        }
                        #endregion
                        
                        // Cells in range of TNT pulse with the fuse timer. Cells in range of an
                        // RPG blast fade with the explosion ratio until it reaches 1, and then
                        // their flag is cleared so the marker stops for good.
                        float markerRatio = 0;
                        {
                            if (cell.IsInRangeOfTntExplosion) { markerRatio = pulse; }
                            else if (cell.IsInRangeOfRPGExplosion) { if (rpgExplosionRatio < 1) { markerRatio = rpgExplosionRatio; } else { cell.IsInRangeOfRPGExplosion = false; } }
                        }

                        // The marker's alpha runs from 0.2 to 0.6 with the ratio, so a ratio of
                        // 0.5 gives 0.4. TNT cells are marked even at a ratio of 0, at the 0.2
                        // minimum.
                        if (cell.IsInRangeOfTntExplosion || markerRatio > 0)
                        {
                            MaximinusGame.Draw2D.SpriteBatch.Draw(
                                Textures.Sheet.Texture,
                                CameraBoulder.Instance.LevelPosToScreenPos(new Point(i, j)),
                                whiteMarker,
                                Color.White * MathHelper.Lerp(0.2f, 0.6f, markerRatio),
                                0,
                                Vector2.Zero,
                                1,
                                SpriteEffects.None,
                                0
                            );
                        }
                    }
                }
            }
            MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW Solids and Outline");
        }
        
        /// <summary>
        /// Must follow Draw_Solids_And_Outline in the same frame, since that pass refills the list;
        /// when V2Zombies is off the list is never filled, so nothing is drawn.
        /// </summary>
        public void Draw_Zombies()
        {
            foreach (ZombieDynItem item in ZombiesDeferredDraw)
            {
                item.Draw();
            }
        }

        /// <summary>
        /// Each of the four quadrants tests its two edge neighbours. Both differing gives a corner
        /// piece, one gives a straight piece turned and flipped to face that side, and none gives
        /// nothing. A cell fully surrounded by its own type therefore draws no outline, and Ending
        /// cells are grey while other base types are gold.
        /// </summary>
        private void Draw_Outline(Cell cell, int levelX, int levelY)
        {
            BaseType baseType = cell.BaseType;
            Vector2 posToDraw = CameraBoulder.Instance.LevelPosToScreenPos(new Point(levelX, levelY));

            switch (baseType)
            {
                case BaseType.Nothing: return;
                case BaseType.Grass: return;
                default:
                    {
                        Color theColor = Color.White;

                        switch (baseType)
                        {
                            case BaseType.Ending: theColor = Color.LightGray; break;
                            default: theColor = Color.Gold; break;
                        }

                        {
                            bool up, left;

                            up = TestShouldDrawBorder(GetCell(levelX, levelY - 1).BaseType, baseType);
                            left = TestShouldDrawBorder(GetCell(levelX - 1, levelY).BaseType, baseType);

                            if (up && left)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, true, SpriteEffects.None, theColor);
                            }
                            else if (up)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, false, SpriteEffects.None, theColor);
                            }
                            else if (left)
                            {
                                DrawOneQuarterEdge(posToDraw, MathHelper.PiOver2 * -1, false, SpriteEffects.FlipHorizontally, theColor);
                            }
                        }

                        {
                            bool up, right;

                            up = TestShouldDrawBorder(GetCell(levelX, levelY - 1).BaseType, baseType);
                            right = TestShouldDrawBorder(GetCell(levelX + 1, levelY).BaseType, baseType);

                            if (up && right)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, true, SpriteEffects.FlipHorizontally, theColor);
                            }
                            else if (up)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, false, SpriteEffects.FlipHorizontally, theColor);
                            }
                            else if (right)
                            {
                                DrawOneQuarterEdge(posToDraw, MathHelper.PiOver2 * -1, false, SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically, theColor);
                            }
                        }

                        {
                            bool down, left;

                            down = TestShouldDrawBorder(GetCell(levelX, levelY + 1).BaseType, baseType);
                            left = TestShouldDrawBorder(GetCell(levelX - 1, levelY).BaseType, baseType);

                            if (down && left)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, true, SpriteEffects.FlipVertically, theColor);
                            }
                            else if (down)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, false, SpriteEffects.FlipVertically, theColor);
                            }
                            else if (left)
                            {
                                DrawOneQuarterEdge(posToDraw, MathHelper.PiOver2 * -1, false, SpriteEffects.None, theColor);
                            }
                        }
                        {
                            bool down, right;

                            down = TestShouldDrawBorder(GetCell(levelX, levelY + 1).BaseType, baseType);
                            right = TestShouldDrawBorder(GetCell(levelX + 1, levelY).BaseType, baseType);

                            if (down && right)
                            {
                                DrawOneQuarterEdge(posToDraw, 0, true, SpriteEffects.FlipVertically | SpriteEffects.FlipHorizontally, theColor);
                            }
                            else if (down)
                            {
                                DrawOneQuarterEdge(posToDraw, MathHelper.Pi, false, SpriteEffects.None, theColor);
                            }
                            else if (right)
                            {
                                DrawOneQuarterEdge(posToDraw, MathHelper.PiOver2, false, SpriteEffects.FlipHorizontally, theColor);
                            }
                        }
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Ending cells are bordered against any other type, including the off-grid sentinel's edge
        /// only if the neighbour differs. Nothing never borders. Every other type borders against
        /// any different type except Ending, so a gold cell next to the level edge or an Ending
        /// cell draws no line there.
        /// </summary>
        private static bool TestShouldDrawBorder(BaseType neighbor, BaseType current)
        {
            switch (current)
            {
                case BaseType.Ending: return neighbor != current;
                case BaseType.Nothing: return false;
                default: return (neighbor != current && neighbor != BaseType.Ending);
            }
        }
        #endregion

        /// <summary>
        /// Off-grid cells are never hit. Otherwise the Euclidean cell distance must be at most the
        /// radius minus 0.1. With radius 3, an offset of (2, 2) gives 2.83 and is hit, while (3, 0)
        /// gives 3 and is not.
        /// </summary>
        public static bool ExplosionTest(int cellX, int cellY, Point explosionLevelPos, float ExplosionCellRadius)
        {
            if (Instance.GetCell(cellX, cellY) == OutOfBorderCell)
            {
                return false;
            }

            double dist = Math.Sqrt(
                Math.Pow(cellX - explosionLevelPos.X, 2) +
                Math.Pow(cellY - explosionLevelPos.Y, 2)
            );
            return (dist <= ExplosionCellRadius - 0.1f);
        }

        public void ExplosionAt(Vector2 explosionPosition, float ExplosionRadiusInCells, float blowbackPower, List<Cell> cellsInRangeOfExplosion, bool taintCellForHighlightingAfterwards)
        {


            // Each listed cell loses its TNT highlight. It is marked for the fading RPG highlight
            // when asked, except for the (-1, -1) sentinel, and is then destroyed.
            foreach (Cell cell in cellsInRangeOfExplosion)
            {
                cell.IsInRangeOfTntExplosion = false;
                if (taintCellForHighlightingAfterwards && cell.RealPosInLevel != new Point(-1, -1))
                {
                    cell.IsInRangeOfRPGExplosion = true;
                }
                cell.Destroy(true, false);
            }

            float lengthFromPCtoExplosion = Vector2.Distance(Statics.mainChar.Position, explosionPosition);
            // The character's distance is measured in cell radii, using the same radius minus 0.1
            // as ExplosionTest. Inside that radius the blowback factor is 1. Beyond it the factor
            // falls linearly to 0 at three radii, so a ratio of 2 gives 1 - 0.5 = 0.5.
            float normalizedRatioPCtoExplosion = lengthFromPCtoExplosion / ((ExplosionRadiusInCells - 0.1f) * Statics.MapCellSize);

            float blowbackPowerComputed = 1;
            if (normalizedRatioPCtoExplosion > 1)
            {
                blowbackPowerComputed = normalizedRatioPCtoExplosion - 1f;
                blowbackPowerComputed /= 2;
                blowbackPowerComputed = 1 - Utils.clampRatio(blowbackPowerComputed);
            }

            PersistentEntities.PullForce += Vector2.Normalize((Statics.mainChar.Position - explosionPosition)) * blowbackPower * blowbackPowerComputed;

            // Standing inside the blast radius kills the character, after the pull force has
            // already been added.
            if (normalizedRatioPCtoExplosion < 1)
            {
                Statics.mainChar.KillBloodExplosion();
            }
        }
    }
}
