using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// Jetpack: while B is held it thrusts the player up, spending its gauge every frame, with its
   /// thrust loop sound.
   /// </summary>
   public class Jetpack : Tool
   {
      /// <summary>
      /// Twice the gravity (0.3 a frame) while climbing slower than MaxClimbSpeed, then just
      /// enough to hold that speed.
      /// </summary>
      const float Thrust = 0.6f;
      const float HoldThrust = 0.3f;
      const float MaxClimbSpeed = 4f;

      bool thrusting;
      readonly Rectangle flameRect;

      public Jetpack(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.Jetpack, Rectangle.Empty, Textures.Sheet.SourceRectangle("JetpackPack"), false, description, price, reloadTime, ratioNeededByShot, true)
      {
         thrusting = false;
         flameRect = Textures.Sheet.SourceRectangle("JetpackFlame");
      }

      protected override bool ImageOnBack
      {
         get { return true; }
      }

      public override void Reset()
      {
         base.Reset();
         // The loop is only kept up by ActualDraw of the current tool, so a tool change or a
         // death must stop it here.
         thrusting = false;
         AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.JetPackThrust] = false;
      }

      public override Vector2 PullForce
      {
         get
         {
            if (!thrusting)
               return Vector2.Zero;
            return -Vector2.UnitY * (Statics.mainChar.VelocityY > -MaxClimbSpeed ? Thrust : HoldThrust);
         }
      }

      public override void Activate(Maximinus.Utils.Input.PressOrRelease pressOrRelease)
      {
         // The gauge is spent frame by frame while held; only the press itself flashes the gauge
         // when it is empty.
         if (pressOrRelease == Maximinus.Utils.Input.PressOrRelease.Press)
            rateOfFire.CanShoot(true);
         base.Activate(pressOrRelease);
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         thrusting = Statics.UpdateGameplay && IsHeld && rateOfFire.CanShoot(false);
         if (thrusting)
            rateOfFire.Shoot();
         AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.JetPackThrust] = thrusting;

         base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);

         if (thrusting)
         {
            // The flame comes out under the pack, on the back (opposite the hand), flickering.
            Vector2 pos = noOffsetPos + cheatOffset + new Vector2(veloSens ? -14f : 14f, 2f + imageRect.Height / 2);
            float flicker = MathHelper.Lerp(0.7f, 1.1f, MaximinusGame.PulsingRatio(MaximinusGame.gameTime, 0.1f));
            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, pos, flameRect, Color.White, 0f,
               new Vector2(flameRect.Width / 2, 0f), new Vector2(1f, flicker), SpriteEffects.None, 0f);
         }
      }
   }
}
