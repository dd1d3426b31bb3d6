using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// Parachute: holding B while falling opens it (PersistentEntities.Parachute); it brakes the
   /// fall down to a safe speed and folds away on landing.
   /// </summary>
   public class Parachute : Tool
   {
      /// <summary>
      /// Falling faster than this (pixels per frame) opens it; slower is a jump or a step.
      /// </summary>
      const float OpenSpeed = 1f;
      /// <summary>
      /// The fall speed it brakes down to, far under the 10.8 that kills on landing.
      /// </summary>
      const float MaxFallSpeed = 2.5f;
      /// <summary>
      /// Part of the excess speed taken away each frame.
      /// </summary>
      const float Brake = 0.5f;
      const double OpeningTime = 0.25;

      readonly Rectangle canopyRect;
      double openTime;

      public Parachute(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.Parachute, Rectangle.Empty, Textures.Sheet.SourceRectangle("ParachutePack"), false, description, price, reloadTime, ratioNeededByShot, true)
      {
         canopyRect = Textures.Sheet.SourceRectangle("ParachuteCanopy");
      }

      protected override bool ImageOnBack
      {
         get { return true; }
      }

      public override Vector2 PullForce
      {
         // Read by Character after gravity is added, so VelocityY is this frame's fall speed.
         get
         {
            if (!PersistentEntities.Parachute.Alive)
               return Vector2.Zero;
            return -Vector2.UnitY * Math.Max(0f, Statics.mainChar.VelocityY - MaxFallSpeed) * Brake;
         }
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         PersistentEntities.Item parachute = PersistentEntities.Parachute;
         if (!parachute.Alive && Statics.UpdateGameplay && IsHeld &&
             !Statics.mainChar.HasFeetOnTheGround && Statics.mainChar.VelocityY > OpenSpeed)
         {
            parachute.Start(Statics.mainChar.Position);
            openTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.Parachute, Statics.mainChar);
         }

         // Folded on the back until it opens.
         if (!parachute.Alive)
            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
      }

      public override void DrawPersistentItem()
      {
         PersistentEntities.Item parachute = PersistentEntities.Parachute;
         // It folds away on landing, on death, and when another tool is picked (only the current
         // tool's PullForce brakes).
         if (!Statics.mainChar.Alive || Statics.mainChar.HasFeetOnTheGround || Tool.Current != this)
         {
            parachute.End();
            return;
         }

         parachute.Position = Statics.mainChar.Position;
         // The canopy unfolds upward from the pack over OpeningTime.
         float opening = Timer.Ratio(MaximinusGame.gameTime, openTime, OpeningTime);
         Vector2 screenPos = Drawing2D.RoundFloatPos(CameraBoulder.Instance.WorldToScreenPos(parachute.Position)) - Vector2.UnitY * 40f * opening;
         MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, screenPos, canopyRect, Color.White, 0f,
            new Vector2(canopyRect.Width / 2, canopyRect.Height / 2), new Vector2(MathHelper.Lerp(0.2f, 1f, opening), opening), SpriteEffects.None, 0f);
      }
   }
}
