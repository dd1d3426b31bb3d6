using System;
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
    /// <summary>
    /// A framed box of the interface: drawn around InsideSize at its screen position plus Offset,
    /// fading (and, in the sliding form, moving) with its transition, with a row of icons and a text.
    /// </summary>
    public class UIBoxBoulder : ObjDrawUpdateWithTransition
    {
        public enum ID { Transparent1 }
        public enum CenterMode { Center, Left, Right }

        private const float TransitionTime = 0.3f;
        private const int Padding = 8;
        private const int BorderWidth = 2;

        /// <summary>
        /// The fill of each box style, a region of the main sheet, indexed by ID.
        /// </summary>
        private static Rectangle[] fills;

        private readonly ID id;
        private readonly CenterMode centerMode;
        private readonly bool slides;
        private readonly Vector2 shownPos, hiddenPos;

        public Point InsideSize;
        public Vector2 Offset;
        public Vector2 screenCenterPos;

        private Texture2D iconTexture;
        /// <summary>
        /// Entry 0 is the icon given to SetTexture; the others follow it in a row. An empty
        /// rectangle keeps its place in the row without drawing.
        /// </summary>
        public readonly List<Rectangle> TextureListHorizontal = new List<Rectangle>();
        private LineOfText text;

        public static void LoadContent()
        {
            fills = new Rectangle[Enum.GetValues(typeof(ID)).Length];
            foreach (ID style in Enum.GetValues(typeof(ID)))
            {
                fills[(int)style] = Textures.Sheet.SourceRectangle("box" + style);
            }
        }

        public UIBoxBoulder(ID id, Point insideSize, Point screenCenterPos, CenterMode centerMode)
            : base(TransitionTime, false, true, false)
        {
            this.id = id;
            InsideSize = insideSize;
            this.screenCenterPos = Utils.PointToVec2(screenCenterPos);
            this.centerMode = centerMode;
        }

        /// <summary>
        /// The sliding form: the box moves from hiddenPos to shownPos as it is shown.
        /// </summary>
        public UIBoxBoulder(ID id, Point insideSize, Point shownPos, Point hiddenPos, bool autoUpdate, bool autoDraw, float seconds)
            : base(seconds, false, autoUpdate, autoDraw)
        {
            this.id = id;
            InsideSize = insideSize;
            this.shownPos = Utils.PointToVec2(shownPos);
            this.hiddenPos = Utils.PointToVec2(hiddenPos);
            screenCenterPos = this.hiddenPos;
            centerMode = CenterMode.Center;
            slides = true;
        }

        public void SetTexture(Texture2D texture, Rectangle icon)
        {
            iconTexture = texture;
            TextureListHorizontal.Clear();
            TextureListHorizontal.Add(icon);
        }

        public void SetText(LineOfText line)
        {
            text = line;
        }

        /// <summary>
        /// The centre of the box on screen, after the offset and the alignment of its position.
        /// </summary>
        public Vector2 ActualCenterPos
        {
            get
            {
                Vector2 center = screenCenterPos + Offset;
                if (centerMode == CenterMode.Right) center.X -= InsideSize.X / 2f;
                else if (centerMode == CenterMode.Left) center.X += InsideSize.X / 2f;
                return center;
            }
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            if (slides)
            {
                screenCenterPos = Vector2.Lerp(hiddenPos, shownPos, MathHelper.SmoothStep(0f, 1f, Transition));
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (Transition <= 0f) return;
            SpriteBatch batch = MaximinusGame.Draw2D.SpriteBatch;
            Vector2 center = ActualCenterPos;
            Rectangle inside = new Rectangle((int)(center.X - InsideSize.X / 2f), (int)(center.Y - InsideSize.Y / 2f), InsideSize.X, InsideSize.Y);
            Rectangle outer = inside;
            outer.Inflate(Padding, Padding);
            Rectangle border = outer;
            border.Inflate(BorderWidth, BorderWidth);
            batch.Draw(MaximinusGame.Draw2D.BlankTex, border, Color.White * 0.5f * Transition);
            batch.Draw(Textures.Sheet.Texture, outer, fills[(int)id], Color.White * Transition);

            if (iconTexture != null)
            {
                // Each icon gets a square slot as high as the inside, scaled down to fit it.
                int slot = InsideSize.Y;
                for (int i = 0; i < TextureListHorizontal.Count; i++)
                {
                    Rectangle icon = TextureListHorizontal[i];
                    if (icon.IsEmpty) continue;
                    float scale = Math.Min(1f, (float)slot / Math.Max(icon.Width, icon.Height));
                    Vector2 slotCenter = new Vector2(inside.X + slot * i + slot / 2f, center.Y);
                    batch.Draw(iconTexture, slotCenter, icon, Color.White * Transition, 0f, new Vector2(icon.Width / 2f, icon.Height / 2f), scale, SpriteEffects.None, 0f);
                }
            }

            if (text != null)
            {
                Vector2 size = MaximinusGame.Draw2D.Font.MeasureString(text.Text);
                Vector2 pos = Drawing2D.RoundFloatPos(center - size / 2f);
                if (text.Shadow)
                    MaximinusGame.Draw2D.DrawStringWithSelectEffect(text.Text, pos, text.ShadowColor * Transition, text.Color * Transition, 1f, 1f);
                else
                    MaximinusGame.Draw2D.DrawString(text.Text, pos, text.Color * Transition, 1f);
            }
        }
    }
}
