// Stand-in for the maker's engine, which is not available: the pad input, with the keyboard standing in
// for the pad (arrows = left stick, A B X Y, Q = LB, E = RB, Enter = Start, Escape = Back,
// PageUp/PageDown = left/right trigger).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Maximinus
{
    public static partial class Utils
    {
        public abstract class Input
        {
            public enum PressOrRelease { Press, Release }

            public bool PadIndexFound;
            public PlayerIndex PlayerIndex;

            /// <summary>
            /// Where the keyboard is read from; a test may point it at a state of its own.
            /// </summary>
            public static Func<KeyboardState> KeyboardSource = Keyboard.GetState;

            protected static readonly Buttons[] Watched =
            {
                Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.Start, Buttons.Back
            };

            private static readonly Dictionary<Keys, Buttons> KeyButtons = new Dictionary<Keys, Buttons>
            {
                { Keys.A, Buttons.A }, { Keys.B, Buttons.B }, { Keys.X, Buttons.X }, { Keys.Y, Buttons.Y },
                { Keys.Q, Buttons.LeftShoulder }, { Keys.E, Buttons.RightShoulder }, { Keys.Enter, Buttons.Start }, { Keys.Escape, Buttons.Back }
            };

            // Index 0..3 are the pads, 4 the keyboard.
            private const int KeyboardSlot = 4;
            private readonly HashSet<Buttons>[] held = { new HashSet<Buttons>(), new HashSet<Buttons>(), new HashSet<Buttons>(), new HashSet<Buttons>(), new HashSet<Buttons>() };
            // Buttons down when the pad was claimed: their release belongs to the claim, not to the game.
            private readonly HashSet<Buttons> swallowed = new HashSet<Buttons>();
            protected int claimedSlot = -1;

            protected KeyboardState keyboard;
            protected GamePadState pad;

            /// <summary>
            /// Reads every source; until a pad is claimed, A or Start on any of them claims it,
            /// then each press and release of the claimed pad or the keyboard is reported.
            /// </summary>
            public virtual void Update(GameTime gameTime)
            {
                keyboard = KeyboardSource();
                pad = PadIndexFound && claimedSlot != KeyboardSlot ? GamePad.GetState(PlayerIndex) : new GamePadState();
                for (int slot = 0; slot <= KeyboardSlot; slot++)
                {
                    bool listened = !PadIndexFound || slot == claimedSlot || slot == KeyboardSlot;
                    HashSet<Buttons> now = ReadButtons(slot);
                    foreach (Buttons b in Watched)
                    {
                        bool wasDown = held[slot].Contains(b), isDown = now.Contains(b);
                        if (wasDown == isDown || !listened) continue;
                        if (!PadIndexFound)
                        {
                            if (isDown && (b == Buttons.A || b == Buttons.Start))
                            {
                                Claim(gameTime, slot, now);
                            }
                        }
                        else if (isDown)
                        {
                            ButtonChanged(gameTime, b, PressOrRelease.Press);
                        }
                        else if (!swallowed.Remove(b))
                        {
                            ButtonChanged(gameTime, b, PressOrRelease.Release);
                        }
                    }
                    held[slot] = now;
                }
            }

            private void Claim(GameTime gameTime, int slot, HashSet<Buttons> down)
            {
                PadIndexFound = true;
                claimedSlot = slot;
                PlayerIndex = slot == KeyboardSlot ? PlayerIndex.One : (PlayerIndex)slot;
                swallowed.UnionWith(down);
                PadFound(gameTime);
            }

            private HashSet<Buttons> ReadButtons(int slot)
            {
                HashSet<Buttons> down = new HashSet<Buttons>();
                if (slot == KeyboardSlot)
                {
                    foreach (KeyValuePair<Keys, Buttons> k in KeyButtons)
                        if (keyboard.IsKeyDown(k.Key)) down.Add(k.Value);
                }
                else
                {
                    GamePadState state = GamePad.GetState((PlayerIndex)slot);
                    if (state.IsConnected)
                        foreach (Buttons b in Watched)
                            if (state.IsButtonDown(b)) down.Add(b);
                }
                return down;
            }

            protected abstract void PadFound(GameTime gameTime);
            protected abstract void ButtonChanged(GameTime gameTime, Buttons button, PressOrRelease pressOrRelease);
        }
    }

    public abstract class InputV2 : Utils.Input
    {
        /// <summary>
        /// True when the claimed pad was a real pad and it has been unplugged.
        /// </summary>
        public bool SinglePadDisconnected
        {
            get { return PadIndexFound && claimedSlot >= 0 && claimedSlot < 4 && !GamePad.GetState(PlayerIndex).IsConnected; }
        }
    }

    public class InputV3 : InputV2
    {
        public delegate void FindPadCallback(GameTime gameTime);
        public delegate void ButtonCallback(GameTime gameTime, Buttons button, Utils.Input.PressOrRelease pressOrRelease);

        /// <summary>
        /// Left stick plus the keyboard arrows, stick up being +Y, at most 1 long.
        /// </summary>
        public static Vector2 DirectionAllSticksCombined;

        /// <summary>
        /// X is the left trigger, Y the right one.
        /// </summary>
        public static Vector2 Triggers;

        private readonly FindPadCallback findPad;
        private readonly ButtonCallback button;

        public InputV3(FindPadCallback findPad, ButtonCallback button)
        {
            this.findPad = findPad;
            this.button = button;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            Vector2 dir = pad.ThumbSticks.Left;
            if (keyboard.IsKeyDown(Keys.Left)) dir.X -= 1;
            if (keyboard.IsKeyDown(Keys.Right)) dir.X += 1;
            if (keyboard.IsKeyDown(Keys.Up)) dir.Y += 1;
            if (keyboard.IsKeyDown(Keys.Down)) dir.Y -= 1;
            if (dir.Length() > 1) dir.Normalize();
            DirectionAllSticksCombined = dir;
            Triggers = new Vector2(
                Math.Max(pad.Triggers.Left, keyboard.IsKeyDown(Keys.PageUp) ? 1f : 0f),
                Math.Max(pad.Triggers.Right, keyboard.IsKeyDown(Keys.PageDown) ? 1f : 0f));
        }

        protected override void PadFound(GameTime gameTime)
        {
            findPad(gameTime);
        }

        protected override void ButtonChanged(GameTime gameTime, Buttons b, Utils.Input.PressOrRelease pressOrRelease)
        {
            button(gameTime, b, pressOrRelease);
        }
    }
}
