using System;
using System.Collections.Generic;
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;

namespace Boulder
{
    /// <summary>
    /// The scene of the intro level (LINTRO): it plays by itself, stage after stage, each stage a
    /// flag that Input, Character, ZombieDynItem and SpecialItem read. Flags only ever go from
    /// false to true (waitForCabin2 aside), in the order they are declared, until Reset.
    /// </summary>
    public static class Intro
    {
        public static List<Character> IntroMiners = new List<Character>();

        public static bool PhoneRinging, phoneDialogFinished, elevator1Reached, cabin1CloseEnough, cabin1HoppedInto, cabin1Finished,
            cabin1HoppedOutOf, waitForCabin2, cabin2Finished, moveToPlatform1Finished, V2watchingZombies, V2RunAway, fallFinished, AllFinished;

        /// <summary>
        /// Line 0 is said by the phone, every other line by the player (SpecialItem places the
        /// bubble by that rule). The bubble holds about four short lines.
        /// </summary>
        public static string[] PhoneDialogs = new string[]
        {
            "Boss! The guys hit\nsomething weird\nat the bottom!",
            "Weird? Weird how?",
            "Hello? ... Hello?",
            "Fine. I'll go down\nand have a look."
        };
        public static int PhoneDialogStatus;
        public static ObjDrawUpdateWithTransition PhoneDialogChange;
        public static double pickaxeStartTime;
        public static int daysRandom;
        public static Rectangle WarningAccidents;
        public static Rectangle WarningWorldRectangle;

        #region LINTRO PLACES
        // These cells are those of Content/Levels/LINTRO.txt; the phone (36.5, 18.5), the sign
        // (39, 93) and the run-away column (51) are fixed by SpecialItem, Character and
        // ZombieDynItem, and the level is drawn around them.

        /// <summary>
        /// The sign Character draws, top-left corner on this cell.
        /// </summary>
        private static readonly Point WarningCell = new Point(39, 93);

        /// <summary>
        /// Column of the vertical track (rows 17 to 84) the player rides down from the office.
        /// The cabin logic calls a cabin once the player is within 2 cells of a track, so walking
        /// left stops as soon as that holds.
        /// </summary>
        private const int Track1Column = 22;

        /// <summary>
        /// The phone hangs at world (1460, 740); the player stops ringing it a little more than a
        /// cell to its right, beside it.
        /// </summary>
        private const float PhoneStopX = 36.5f * Statics.MapCellSize + 50f;

        /// <summary>
        /// The horizontal track (row 84, cells 29 to 47) is a bridge over the cavern: only its end
        /// cell 29 has floor under it. A caught player is held at the cabin's centre, and his
        /// collision box then reaches 14 px left of it and 21 px below it: touching the floor of
        /// cell 29 there, he would be stuck in it and killed. The cabin comes from the right and
        /// catches him with its centre 12 to 14 px right of his, so he must wait 6 to 13 px past
        /// the start of cell 30, where his left side still stands on cell 29. He runs at 4.5 px a
        /// frame and slides 25.5 px once he stops walking, so he stops walking here.
        /// </summary>
        private const float Track2EntryX = 30 * Statics.MapCellSize - 19f;

        /// <summary>
        /// Once he has dropped onto the platform, the player walks on to the middle of cell 51,
        /// from where the miners' tunnel, the sign and the pool are all on screen.
        /// </summary>
        private const float PlatformStopX = 51 * Statics.MapCellSize + Statics.MapCellSize / 2f;

        /// <summary>
        /// Cells given to Character.NewIntroMiner. ResetIntroMiner centres a miner half a cell
        /// left of the given cell's corner, that is in the column before it: these miners stand in
        /// columns 53, 57 and 61 of the tunnel (floor row 95), each facing the soil it digs on its
        /// left. Four zombies wait further right, each in a one-cell dip so that it is made clear
        /// of the floor. That is one zombie more than there are miners: a zombie that has eaten a
        /// miner can lose its cell to the zombie the miner turns into, so the last one walks past
        /// the dead miners on to column 51 even if every eater is lost.
        /// </summary>
        private static readonly Point[] MinerCells = new Point[] { new Point(54, 94), new Point(58, 94), new Point(62, 94) };
        #endregion

        #region TIMING
        /// <summary>
        /// The phone sound is played again each time this has passed while it rings.
        /// </summary>
        private const double RingPeriod = 1.2;

        /// <summary>
        /// How long a dialog line stays fully shown, between its fade in and its fade out, and how
        /// long each fade takes.
        /// </summary>
        private const double LineSeconds = 2.4;
        private const float FadeSeconds = 0.3f;

        /// <summary>
        /// Distance the cabin moves in one frame when the stick is fully pushed (PersistentEntities
        /// moves it by the wanted direction times 10): the cabin is at the end of its track when
        /// one such step would take it into the end cell.
        /// </summary>
        private const float CabinStep = 10f;

        /// <summary>
        /// The cabin comes up the shaft to the player's height; the player steps in once it is
        /// this close vertically.
        /// </summary>
        private const float CabinCloseEnoughY = 10f;

        /// <summary>
        /// Seconds of play in the current stage (the ringing or the current dialog line). Counted
        /// only while the scene runs, so a paused game does not eat a line.
        /// </summary>
        private static double stageSeconds;
        private static double nextRingSeconds;

        /// <summary>
        /// The end of the scene starts level 0 only once.
        /// </summary>
        private static bool levelZeroRequested;

        /// <summary>
        /// The sign's day count comes from its own generator: the shared one is reseeded to a fixed
        /// seed while the level loads, so it would show the same count every time.
        /// </summary>
        private static readonly Random daysGenerator = new Random();
        #endregion

        public static void LoadContent()
        {
            WarningAccidents = Textures.Sheet.SourceRectangle("warningAccidents");
            WarningWorldRectangle = new Rectangle(WarningCell.X * Statics.MapCellSize, WarningCell.Y * Statics.MapCellSize, WarningAccidents.Width, WarningAccidents.Height);
            PhoneDialogChange = new ObjDrawUpdateWithTransition(FadeSeconds, false, true, false);

            // The miners are made once: each Character registers objects with the engine, so
            // making new ones at every reset would pile them up.
            IntroMiners.Clear();
            foreach (Point cell in MinerCells)
            {
                IntroMiners.Add(Character.NewIntroMiner(cell));
            }
        }

        /// <summary>
        /// Called by Level's load thread once the intro level is built and the player is placed:
        /// the scene starts again from the ringing phone.
        /// </summary>
        public static void Reset()
        {
            PhoneRinging = true;
            phoneDialogFinished = elevator1Reached = cabin1CloseEnough = cabin1HoppedInto = cabin1Finished = false;
            cabin1HoppedOutOf = waitForCabin2 = cabin2Finished = moveToPlatform1Finished = false;
            V2watchingZombies = V2RunAway = fallFinished = AllFinished = false;
            levelZeroRequested = false;

            PhoneDialogStatus = 0;
            PhoneDialogChange.ForceResetWithoutTransition(false);
            stageSeconds = 0;
            nextRingSeconds = 0;
            pickaxeStartTime = 0;
            daysRandom = daysGenerator.Next(2, 1000);

            LinkElevatorTracks();

            foreach (Character miner in IntroMiners)
            {
                miner.ResetIntroMiner();
            }
        }

        #region TRACKS
        /// <summary>
        /// The level file only marks elevator cells; the cabin logic follows ElevatorCellNext and
        /// ElevatorCellPrevious. Each run of neighbouring elevator cells is one track, linked both
        /// ways from its top or left end to its other end, as the elevator builder links the cells
        /// it lays.
        /// </summary>
        private static void LinkElevatorTracks()
        {
            Level level = Level.Instance;
            var visited = new HashSet<Cell>();
            // Scanning rows top to bottom and each row left to right meets a straight track (the
            // only kind LINTRO has) first at its top or left end.
            for (int y = 0; y < level.DataSize.Y; y++)
            {
                for (int x = 0; x < level.DataSize.X; x++)
                {
                    Cell start = level.GetCell(x, y);
                    if (start.BaseType != BaseType.Elevator || visited.Contains(start))
                    {
                        continue;
                    }

                    Cell previous = null;
                    Cell current = start;
                    while (current != null)
                    {
                        visited.Add(current);
                        current.ElevatorCellPrevious = previous;
                        current.ElevatorCellNext = null;
                        if (previous != null)
                        {
                            previous.ElevatorCellNext = current;
                        }
                        previous = current;
                        current = NextTrackCell(current, visited);
                    }
                }
            }
        }

        /// <summary>
        /// The elevator cell beside this one (right, below, left or above) that is not on the
        /// track yet, or null at the end of the track.
        /// </summary>
        private static Cell NextTrackCell(Cell cell, HashSet<Cell> visited)
        {
            Point pos = cell.RealPosInLevel;
            Point[] sides = { new Point(1, 0), new Point(0, 1), new Point(-1, 0), new Point(0, -1) };
            foreach (Point side in sides)
            {
                Cell next = Level.Instance.GetCell(pos.X + side.X, pos.Y + side.Y);
                if (next.BaseType == BaseType.Elevator && !visited.Contains(next))
                {
                    return next;
                }
            }
            return null;
        }

        /// <summary>
        /// True when one full step of the cabin along dir would take it off its track or into an
        /// end cell, which the cabin logic refuses: the ride is over.
        /// </summary>
        private static bool CabinAtTrackEnd(Vector2 dir)
        {
            Cell next = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(PersistentEntities.ElevatorCabin.Position + dir * CabinStep));
            return next.BaseType != BaseType.Elevator || next.ElevatorCellNext == null || next.ElevatorCellPrevious == null;
        }
        #endregion

        #region SCENE
        /// <summary>
        /// Moves the scene on by one frame: each stage waits for what the player (moved by Input
        /// from the flags) or the cabin has reached, then raises the next flag.
        /// </summary>
        private static void UpdateScene(GameTime gameTime)
        {
            Character player = Statics.mainChar;
            bool caught = PersistentEntities.ElevatorHasCatchedCharacter;
            stageSeconds += gameTime.ElapsedGameTime.TotalSeconds;

            if (AllFinished)
            {
                // The pickaxe has splashed (Character.Draw): level 0 starts as skipping starts it.
                if (!levelZeroRequested)
                {
                    levelZeroRequested = true;
                    Menus.DeferredLoadAndStartLevel(0, Menus.MainMenu);
                }
            }
            else if (PhoneRinging)
            {
                if (stageSeconds >= nextRingSeconds)
                {
                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.Phone, player);
                    nextRingSeconds = stageSeconds + RingPeriod;
                }
                if (player.Position.X <= PhoneStopX)
                {
                    PhoneRinging = false;
                    PhoneDialogStatus = 0;
                    PhoneDialogChange.Shown = true;
                    stageSeconds = 0;
                }
            }
            else if (!phoneDialogFinished)
            {
                UpdateDialog();
            }
            else if (!elevator1Reached)
            {
                elevator1Reached = Math.Abs(player.PosLevel.X - Track1Column) <= 2;
            }
            else if (!cabin1CloseEnough)
            {
                cabin1CloseEnough = PersistentEntities.ElevatorCabin.Alive && Math.Abs(PersistentEntities.ElevatorCabin.Position.Y - player.Position.Y) < CabinCloseEnoughY;
            }
            else if (!cabin1HoppedInto)
            {
                cabin1HoppedInto = caught;
            }
            else if (!cabin1Finished)
            {
                cabin1Finished = caught && CabinAtTrackEnd(Vector2.UnitY);
            }
            else if (!cabin1HoppedOutOf)
            {
                cabin1HoppedOutOf = !caught;
            }
            else if (!cabin2Finished)
            {
                // At the start of the second track the player stands still until its cabin has
                // come and caught him.
                waitForCabin2 = !caught && player.Position.X >= Track2EntryX;
                if (caught && CabinAtTrackEnd(Vector2.UnitX))
                {
                    cabin2Finished = true;
                    waitForCabin2 = false;
                }
            }
            else if (!moveToPlatform1Finished)
            {
                if (!caught && player.HasFeetOnTheGround && player.Position.X >= PlatformStopX)
                {
                    moveToPlatform1Finished = true;
                    V2watchingZombies = true;
                }
            }
            else if (!fallFinished)
            {
                // V2RunAway is raised by the first zombie to reach column 51; the player then runs
                // left off the platform into the pool, and the scene ends once he swims.
                if (V2RunAway && player.swimTransition.Shown)
                {
                    fallFinished = true;
                    pickaxeStartTime = gameTime.TotalGameTime.TotalSeconds;
                }
            }
        }

        /// <summary>
        /// Each line fades in, stays LineSeconds, fades out; the next one starts once the bubble
        /// has fully gone, and the dialog is over after the last.
        /// </summary>
        private static void UpdateDialog()
        {
            if (PhoneDialogChange.Shown)
            {
                if (stageSeconds >= FadeSeconds + LineSeconds)
                {
                    PhoneDialogChange.Shown = false;
                }
            }
            else if (PhoneDialogChange.Transition <= 0f)
            {
                if (PhoneDialogStatus + 1 < PhoneDialogs.Length)
                {
                    PhoneDialogStatus++;
                    PhoneDialogChange.Shown = true;
                    stageSeconds = 0;
                }
                else
                {
                    phoneDialogFinished = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Runs the scene once per frame, only while the intro level is loaded and gameplay runs
        /// (no menu, no pending load).
        /// </summary>
        public class Updater : ObjDrawUpdate
        {
            public Updater() : base(true, false) { }

            public override void Update(GameTime gameTime)
            {
                if (!Level.IsIntro || !Level.Instance.Loaded || !Statics.UpdateGameplay)
                {
                    return;
                }
                UpdateScene(gameTime);
            }
        }
    }
}
