// Stand-in for the maker's engine, which is not available: the game base class the program derives from.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Maximinus.Audio;

namespace Maximinus
{
    /// <summary>
    /// Base of the game: keeps the frame's clock and counter in statics, and updates and draws every
    /// ObjDrawUpdate that asked for it, in creation order.
    /// </summary>
    public class MaximinusGame : Game
    {
        public static MaximinusGame Instance;
        public static ContentManager ContentManager;
        public static GameTime gameTime = new GameTime();
        public static int CurrentFrame;
        public static Drawing2D Draw2D;
        public static volatile string ContentLoadString = "";
        public static volatile bool ContentLoadFinished;

        // Objects are created from loading threads while the main thread walks the lists, so both
        // are guarded and walked from a copy.
        private static readonly List<ObjDrawUpdate> autoUpdated = new List<ObjDrawUpdate>();
        private static readonly List<ObjDrawUpdate> autoDrawn = new List<ObjDrawUpdate>();

        public MaximinusGame()
        {
            Instance = this;
        }

        internal static void Register(ObjDrawUpdate obj, bool autoUpdate, bool autoDraw)
        {
            lock (autoUpdated)
            {
                if (autoUpdate) autoUpdated.Add(obj);
                if (autoDraw) autoDrawn.Add(obj);
            }
        }

        private static ObjDrawUpdate[] Snapshot(List<ObjDrawUpdate> list)
        {
            lock (autoUpdated)
            {
                return list.ToArray();
            }
        }

        protected override void Update(GameTime time)
        {
            gameTime = time;
            CurrentFrame++;
            foreach (ObjDrawUpdate obj in Snapshot(autoUpdated))
            {
                obj.Update(time);
            }
            SongPlaylist.Update();
            base.Update(time);
        }

        /// <summary>
        /// Draws the auto-drawn objects; the caller has begun the sprite batch.
        /// </summary>
        protected override void Draw(GameTime time)
        {
            foreach (ObjDrawUpdate obj in Snapshot(autoDrawn))
            {
                obj.Draw(time);
            }
            base.Draw(time);
        }

        /// <summary>
        /// A triangle wave over period seconds: 0 at the start, 1 halfway, 0 again at the end.
        /// </summary>
        public static float PulsingRatio(GameTime time, float period)
        {
            double phase = time.TotalGameTime.TotalSeconds % period / period;
            return (float)(phase < 0.5 ? phase * 2 : 2 - phase * 2);
        }

        public static float PulsingRatioSmooth(GameTime time, float period)
        {
            return MathHelper.SmoothStep(0f, 1f, PulsingRatio(time, period));
        }

        /// <summary>
        /// True once the splash time and its fade have run since the game started.
        /// </summary>
        public static bool SplashScreenFinished(float seconds, float fade)
        {
            return gameTime.TotalGameTime.TotalSeconds >= seconds + fade;
        }

        // The maker's profiler overlay has no counterpart here: these marks record nothing.
        public static void Debug_TimeRuler_BeginMark(int bar, string name, Color color) { }
        public static void Debug_TimeRuler_EndMark(int bar, string name) { }
    }
}
