using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;

namespace Boulder
{
    /// <summary>
    /// The scene of the intro level (LINTRO): it plays by itself, stage after stage, each stage a
    /// flag that Input, Character, ZombieDynItem and SpecialItem read.
    /// </summary>
    public static class Intro
    {
        public static List<Character> IntroMiners = new List<Character>();

        public static bool PhoneRinging, phoneDialogFinished, elevator1Reached, cabin1CloseEnough, cabin1HoppedInto, cabin1Finished,
            cabin1HoppedOutOf, waitForCabin2, cabin2Finished, moveToPlatform1Finished, V2watchingZombies, V2RunAway, fallFinished, AllFinished;

        public static string[] PhoneDialogs;
        public static int PhoneDialogStatus;
        public static ObjDrawUpdateWithTransition PhoneDialogChange;
        public static double pickaxeStartTime;
        public static int daysRandom;
        public static Rectangle WarningAccidents;
        public static Rectangle WarningWorldRectangle;

        public static void LoadContent()
        {
            WarningAccidents = Textures.Sheet.SourceRectangle("warningAccidents");
            PhoneDialogChange = new ObjDrawUpdateWithTransition(0.3f, false, true, false);
        }

        public static void Reset()
        {
            PhoneRinging = true;
        }

        /// <summary>
        /// Runs the scene once per frame.
        /// </summary>
        public class Updater : ObjDrawUpdate
        {
            public Updater() : base(true, false) { }

            public override void Update(GameTime gameTime)
            {
                if (!Level.IsIntro || !Level.Instance.Loaded) return;
            }
        }
    }
}
