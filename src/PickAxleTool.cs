using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// The pickaxe (Tool.PickAxle), always held: at rest in the hand, and swung while the
   /// character is in Character.MainState.ActivatePickAxle (X). Character hides it on death and
   /// Reset shows it again. It is drawn for the intro miners too, from their own state.
   /// </summary>
   public class PickAxleTool : Tool
   {
      /// <summary>
      /// Angles in degrees for a character facing right, 0 = the head straight up, growing
      /// clockwise; a left-facing character mirrors them.
      /// </summary>
      const float RestAngle = 30f;
      static readonly Vector2 SwingSideways = new Vector2(-60f, 110f);
      static readonly Vector2 SwingDown = new Vector2(-30f, 170f);
      static readonly Vector2 SwingUp = new Vector2(150f, -10f);

      public PickAxleTool()
         : base(Tool.ID.None, Textures.Sheet.SourceRectangle("toolIconPickAxle"), Textures.Sheet.SourceRectangle("PickAxleInHand"), true, "", 0, 0f, 0f, false)
      {
         Transition.ForceResetWithoutTransition(true);
      }

      public override void Reset()
      {
         base.Reset();
         Transition.Shown = true;
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         if (Transition.Transition == 0f)
            return;

         float angle = RestAngle;
         if (mainState == Character.MainState.ActivatePickAxle)
         {
            // Only the player's own animation frame is known; Character draws at this rounded
            // screen position, which tells the player from an intro miner. A miner's pickaxe is
            // shown at the end of the stroke.
            bool isPlayer = noOffsetPos == Drawing2D.RoundFloatPos(CameraBoulder.Instance.WorldToScreenPos(Statics.mainChar.Position));
            float progress = 1f;
            Vector2 swing = SwingSideways;
            if (isPlayer)
            {
               int lastFrame = Math.Max(1, Textures.Sprites.MainActivatePickAxle.Layers.Length - 1);
               progress = MathHelper.Clamp(Statics.mainChar.MainAnimFrameIndex / (float)lastFrame, 0f, 1f);
               // The same axis rule as Character's mining: vertical only when strictly larger,
               // stick up is +Y.
               Vector2 wanted = Statics.mainChar.WantedDirection;
               if (Math.Abs(wanted.Y) > Math.Abs(wanted.X))
                  swing = wanted.Y > 0f ? SwingUp : SwingDown;
            }
            angle = MathHelper.Lerp(swing.X, swing.Y, Utils.SmoothStep(progress));
         }

         // Held by the end of the handle, at the hand on the facing side.
         Vector2 hand = noOffsetPos + cheatOffset + new Vector2(veloSens ? 8f : -8f, 6f);
         float rotation = MathHelper.ToRadians(angle) * (veloSens ? 1f : -1f);
         MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, hand, imageRect, Color.White * Transition.Transition, rotation,
            new Vector2(imageRect.Width / 2, imageRect.Height), 1f, veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
      }
   }
}
