// Stand-in for the maker's engine, which is not available: objects the game updates and draws each frame.
using Microsoft.Xna.Framework;

namespace Maximinus
{
    public class ObjDrawUpdate
    {
        /// <summary>
        /// autoUpdate and autoDraw put the object in the lists MaximinusGame walks every frame.
        /// </summary>
        public ObjDrawUpdate(bool autoUpdate, bool autoDraw)
        {
            MaximinusGame.Register(this, autoUpdate, autoDraw);
        }

        // An object that only keeps state has nothing to do here; drawable ones override these.
        public virtual void Update(GameTime gameTime) { }
        public virtual void Draw(GameTime gameTime) { }
    }

    /// <summary>
    /// A shown/hidden state with a Transition that moves from 0 to 1 toward it in the given time.
    /// </summary>
    public class ObjDrawUpdateWithTransition : ObjDrawUpdate
    {
        private readonly float seconds;
        private bool shown;
        private float transition;

        public ObjDrawUpdateWithTransition(float seconds) : this(seconds, false, true, false) { }

        public ObjDrawUpdateWithTransition(float seconds, bool shown, bool autoUpdate, bool autoDraw) : base(autoUpdate, autoDraw)
        {
            this.seconds = seconds;
            this.shown = shown;
            transition = shown ? 1f : 0f;
        }

        public bool Shown
        {
            get { return shown; }
            set
            {
                if (value == shown) return;
                shown = value;
                if (shown) OnShown();
                else OnHide();
            }
        }

        public float Transition { get { return transition; } }

        protected virtual void OnShown() { }
        protected virtual void OnHide() { }

        /// <summary>
        /// Jumps straight to the end state, without calling OnShown or OnHide.
        /// </summary>
        public void ForceResetWithoutTransition(bool shown = false)
        {
            this.shown = shown;
            transition = shown ? 1f : 0f;
        }

        public override void Update(GameTime gameTime)
        {
            float step = seconds <= 0f ? 1f : (float)(gameTime.ElapsedGameTime.TotalSeconds / seconds);
            transition = shown ? MathHelper.Min(1f, transition + step) : MathHelper.Max(0f, transition - step);
        }
    }
}
