// Stand-in for the maker's engine, which is not available: maths, random and small helpers.
using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public static partial class Utils
    {
        private const int ResetSeed = 1234;

        // Cells, the map and the characters draw random numbers on several threads at once, and a
        // shared System.Random breaks under that, so each thread has its own.
        [ThreadStatic] private static Random random;

        public static Random Random
        {
            get { return random ?? (random = new Random(Environment.TickCount ^ Environment.CurrentManagedThreadId)); }
        }

        /// <summary>
        /// Restarts this thread's sequence from a fixed seed, so what follows repeats.
        /// </summary>
        public static void RandomReset()
        {
            random = new Random(ResetSeed);
        }

        public static bool RandomBool { get { return Random.Next(2) == 0; } }
        public static float RandomRatio { get { return (float)Random.NextDouble(); } }
        public static bool OneChanceOutOf(int n) { return Random.Next(n) == 0; }

        public static float clampRatio(this float value) { return MathHelper.Clamp(value, 0f, 1f); }

        /// <summary>
        /// One step of a ramp that goes from 0 to 1 in the given number of frames.
        /// </summary>
        public static float incrementRatio(this float value, int frames) { return Math.Min(1f, value + 1f / frames); }
        public static float decrementRatio(this float value, int frames) { return Math.Max(0f, value - 1f / frames); }

        public static Vector2 PointToVec2(this Point p) { return new Vector2(p.X, p.Y); }
        public static Point Vec2ToPoint(this Vector2 v) { return new Point((int)v.X, (int)v.Y); }
        public static Vector2 RoundFloatPos(this Vector2 v) { return Drawing2D.RoundFloatPos(v); }

        public static Color LerpColor(Color a, Color b, float amount) { return Color.Lerp(a, b, amount); }
        public static Vector2 LerpVector2(Vector2 a, Vector2 b, float amount) { return Vector2.Lerp(a, b, amount); }
        public static Point LerpPoint(Point a, Point b, float amount)
        {
            return new Point((int)Math.Round(MathHelper.Lerp(a.X, b.X, amount)), (int)Math.Round(MathHelper.Lerp(a.Y, b.Y, amount)));
        }

        /// <summary>
        /// A shade of color with each channel moved at random by up to variation (0..1 units).
        /// </summary>
        public static Color ColorVariationOf(this Color color, Vector3 variation)
        {
            Vector3 shift = new Vector3(
                (RandomRatio * 2 - 1) * variation.X,
                (RandomRatio * 2 - 1) * variation.Y,
                (RandomRatio * 2 - 1) * variation.Z);
            Color shade = new Color(Vector3.Clamp(color.ToVector3() + shift, Vector3.Zero, Vector3.One));
            shade.A = color.A;
            return shade;
        }

        public static float PointDistance(Point a, Point b) { return Vector2.Distance(a.PointToVec2(), b.PointToVec2()); }
        public static int Modulo(int value, int n) { return ((value % n) + n) % n; }
        public static float SmoothStep(float x) { return MathHelper.SmoothStep(0f, 1f, x); }

        public static double AngleRadInTwoPiRange(double angle)
        {
            angle %= Math.PI * 2;
            return angle < 0 ? angle + Math.PI * 2 : angle;
        }

        /// <summary>
        /// A triangle wave that goes up and down pulses times while ratio runs from 0 to 1.
        /// </summary>
        public static float PulsingRatio(float ratio, float pulses)
        {
            double phase = ratio * pulses;
            phase -= Math.Floor(phase);
            return (float)(phase < 0.5 ? phase * 2 : 2 - phase * 2);
        }

        public static float PulsingRatio(Timer timer, float pulses)
        {
            return PulsingRatio((float)timer.ElapsedRatio(MaximinusGame.gameTime), pulses);
        }

        /// <summary>
        /// Fills corners with top-left, top-right, bottom-left and bottom-right; the right and
        /// bottom edges are the last pixels inside the rectangle.
        /// </summary>
        public static void Rectangle_GetCorners(Rectangle r, Point[] corners)
        {
            corners[0] = new Point(r.Left, r.Top);
            corners[1] = new Point(r.Right - 1, r.Top);
            corners[2] = new Point(r.Left, r.Bottom - 1);
            corners[3] = new Point(r.Right - 1, r.Bottom - 1);
        }

        private static string[] numberStrings;

        public static void InitFirst1000NumberStrings()
        {
            string[] strings = new string[1000];
            for (int i = 0; i < strings.Length; i++)
                strings[i] = i.ToString();
            numberStrings = strings;
        }

        /// <summary>
        /// Replaces the builder's text with value, taking 0..999 from the table built at start-up.
        /// </summary>
        public static void IntToString_NoAlloc(int value, StringBuilder builder)
        {
            builder.Clear();
            if (numberStrings != null && value >= 0 && value < numberStrings.Length)
                builder.Append(numberStrings[value]);
            else
                builder.Append(value);
        }

        public static void DebugOut(string message)
        {
            Console.Error.WriteLine(message);
        }

        /// <summary>
        /// There is no store here: the request is written out and nothing is bought.
        /// </summary>
        public static void ShowMarketPlace_DontRaiseException(PlayerIndex player)
        {
            Console.WriteLine("The store is not available here: nothing was bought.");
        }
    }

    public static class MyMath
    {
        /// <summary>
        /// The angle in 0..2pi, measured from +X toward +Y.
        /// </summary>
        public static double AngleRadFromVectorNorm(Vector2 v) { return Utils.AngleRadInTwoPiRange(Math.Atan2(v.Y, v.X)); }
        public static Vector2 VectorNormFromAngleRad(double angle) { return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)); }
    }
}
