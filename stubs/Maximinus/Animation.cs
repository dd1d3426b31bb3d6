// Stand-in for the maker's engine, which is not available: frame animations over layered textures.
using System;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    public class Animation2D
    {
        public readonly Layer[] Layers;
        public readonly float FrameTime;
        public readonly bool Loop;

        public Animation2D(Layer[] layers, float frameTime, bool loop)
        {
            Layers = layers;
            FrameTime = frameTime;
            Loop = loop;
        }

        public int FrameCount { get { return Layers.Length; } }
    }

    /// <summary>
    /// Plays one Animation2D. It is a struct so that fields of this type work without new; the frame
    /// moves on when it is drawn, by the frame's game time times the speed, once per frame.
    /// </summary>
    public struct Animation2DPlayer
    {
        private Animation2D animation;
        private double time;
        // The frame number plus one of the last advance, so the default 0 means never.
        private int advancedOnFramePlusOne;

        public Animation2D Animation { get { return animation; } }

        public void PlayAnimation(Animation2D newAnimation)
        {
            if (animation == newAnimation) return;
            ReplayAnimation(newAnimation);
        }

        public void ReplayAnimation(Animation2D newAnimation)
        {
            animation = newAnimation;
            time = 0;
            advancedOnFramePlusOne = 0;
        }

        public int TotalFramesPlayed
        {
            get { return animation == null ? 0 : (int)(time / animation.FrameTime); }
        }

        public int FrameIndex
        {
            get
            {
                if (animation == null) return 0;
                int frame = TotalFramesPlayed;
                return animation.Loop ? frame % animation.FrameCount : Math.Min(frame, animation.FrameCount - 1);
            }
        }

        public bool IsFinished
        {
            get { return animation != null && !animation.Loop && TotalFramesPlayed >= animation.FrameCount; }
        }

        public bool IsPlaying
        {
            get { return animation != null && !IsFinished; }
        }

        private void Advance(GameTime gameTime, float speed)
        {
            if (animation == null || advancedOnFramePlusOne == MaximinusGame.CurrentFrame + 1) return;
            advancedOnFramePlusOne = MaximinusGame.CurrentFrame + 1;
            time += gameTime.ElapsedGameTime.TotalSeconds * speed;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, float speed, float rotation, SpriteEffects effects, float depth, Color color)
        {
            Draw(gameTime, spriteBatch, pos, null, speed, rotation, effects, depth, color, 1f);
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, SpriteEffects effects, float depth)
        {
            Draw(gameTime, spriteBatch, pos, null, 1f, 0f, effects, depth, Color.White, 1f);
        }

        /// <summary>
        /// The origin is the centre of the whole frame even when src crops it, so a cropped bar
        /// still starts at the frame's left edge.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, Rectangle? src, float speed, float rotation, SpriteEffects effects, float depth, Color color, float scale = 1f)
        {
            Advance(gameTime, speed);
            if (animation == null || IsFinished) return;
            Texture2D tex = animation.Layers[FrameIndex].Tex;
            spriteBatch.Draw(tex, pos, src, color, rotation, new Vector2(tex.Width / 2, tex.Height / 2), scale, effects, depth);
        }

        /// <summary>
        /// The frame and, right below it, its upside-down reflection.
        /// </summary>
        public void DrawWithVerticalMirror(GameTime gameTime, SpriteBatch spriteBatch, Vector2 pos, float depth)
        {
            Advance(gameTime, 1f);
            if (animation == null || IsFinished) return;
            Texture2D tex = animation.Layers[FrameIndex].Tex;
            Vector2 origin = new Vector2(tex.Width / 2, tex.Height / 2);
            spriteBatch.Draw(tex, pos, null, Color.White, 0f, origin, 1f, SpriteEffects.None, depth);
            spriteBatch.Draw(tex, pos + Vector2.UnitY * tex.Height, null, Color.White, 0f, origin, 1f, SpriteEffects.FlipVertically, depth);
        }
    }
}
