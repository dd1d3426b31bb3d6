/*
 * Animates a falling rock on top of the grid-movement logic of DynamicItem. The first instance
 * fills a static table of sixteen sprite frames, and each rock then starts on a random frame that
 * advances only while the rock is moving. Update sets the darkening transition from the parent
 * cell's liquid count and then hands movement to the base class. Draw passes the current frame to
 * the base drawing routine.
 */
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using System;

namespace Boulder
{
    public class BoulderDynItem : DynamicItem
    {
        static bool init = false;
        /// <summary>
        /// Runs once, on the first construction; i from 0 to 15 gives the names rock01 to rock16.
        /// </summary>
        static void Init()
        {
            init = true;
            for (int i = 0; i < SrcRects.Length; i++)
                SrcRects[i] = Textures.Sheet.SourceRectangle("rock" + (i + 1).ToString("00"));
                
        }
        private static Rectangle[] SrcRects = new Rectangle[16];
        private int frameIndex;

        public BoulderDynItem(Cell MyParentCell) : base(MyParentCell, TexLiquid, SolidType.Boulder, new Color(50, 50, 50))
        {
            if (!init)
            {
                Init();
            }
            frameIndex = Utils.Random.Next(0, SrcRects.Length - 1);
        }

        public override void Update()
        {
            AboveLiquid.Shown = MyParentCell.NbLiquids > 1;
            // Steps the transition only while it still has to move toward 1 (shown) or back toward
            // 0 (hidden).
            if ((AboveLiquid.Shown && (AboveLiquid.Transition < 1f)) || (!AboveLiquid.Shown && AboveLiquid.Transition > 0f))
            {
                AboveLiquid.Update(MaximinusGame.gameTime);
            }
            base.Update();
        }

        public override void Draw()
        {
            // Advances the frame on two of every three frames, those not divisible by 3. It does
            // so only while the rock is offset from its cell or on the frame its fall finishes;
            // Modulo wraps 15 back to 0.
            if (Statics.UpdateGameplay && MaximinusGame.CurrentFrame % 3 != 0)
            {
                if (offset != Point.Zero || lastFrameOfMovement)
                {
                    frameIndex++;
                    frameIndex = Utils.Modulo(frameIndex, SrcRects.Length);
                }
            }
            Draw(SrcRects[frameIndex]);
        }

        public override Rectangle OutlineWorldCoord
        {
            get
            {
                // The cell's world position is shifted by the movement offset still in progress,
                // so the outline follows the gliding sprite rather than the cell it is already
                // linked to.
                Point p = Utils.Vec2ToPoint(CameraBoulder.Instance.LevelPosToWorldPos(PosInLevel));
                Rectangle r = new Rectangle(p.X, p.Y, Statics.MapCellSize, Statics.MapCellSize);
                r.X += offset.X;
                r.Y += offset.Y;
                return r;
            }
        }

    }
}
