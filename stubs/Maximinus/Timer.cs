// Stand-in for the maker's engine, which is not available: a countdown on game time.
using System;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public class Timer
    {
        private double start;
        private double duration;
        private bool started;

        public Timer() { }

        /// <summary>
        /// The engine's form for timers that are armed later; like the plain form, it starts stopped.
        /// </summary>
        public Timer(bool startsStopped) { }

        public Timer(GameTime gameTime, double seconds)
        {
            Reset(gameTime, seconds);
        }

        public bool Started { get { return started; } }

        public void Reset(GameTime gameTime, double seconds)
        {
            start = gameTime.TotalGameTime.TotalSeconds;
            duration = seconds;
            started = true;
        }

        public void Stop()
        {
            started = false;
        }

        /// <summary>
        /// 0 when stopped, then from 0 to 1 over the duration, staying at 1 after it.
        /// </summary>
        public double ElapsedRatio(GameTime gameTime)
        {
            if (!started) return 0;
            return Ratio(gameTime, start, duration);
        }

        public bool IsFinished(GameTime gameTime)
        {
            return started && ElapsedRatio(gameTime) >= 1;
        }

        public static float Ratio(GameTime gameTime, double startTime, double duration)
        {
            if (duration <= 0) return 1f;
            return (float)Math.Clamp((gameTime.TotalGameTime.TotalSeconds - startTime) / duration, 0, 1);
        }
    }
}
