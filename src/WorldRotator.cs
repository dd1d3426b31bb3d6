using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// Turns the whole level a quarter turn (Level.ChangeGravity), the way the stick points.
   /// Gameplay is held while LaunchRatio runs from 0 to 1. It refuses to work inside the start
   /// room and restarts the warning GUI shows.
   /// </summary>
   public class WorldRotator : Tool
   {
      const double LaunchTime = 1.2;
      const double WarningTime = 3;

      static readonly Timer launchTimer = new Timer();
      static readonly Timer warningTimer = new Timer();

      /// <summary>
      /// 0 → 1 during a rotation, 1 at rest. Statics.UpdateGameplay is false below 1.
      /// </summary>
      public static float LaunchRatio
      {
         get { return launchTimer.Started ? (float)launchTimer.ElapsedRatio(MaximinusGame.gameTime) : 1f; }
      }

      /// <summary>
      /// 0 → 1 after a refused use, 1 at rest; GUI shows its warning box below 1.
      /// </summary>
      public static float WarningRatio
      {
         get { return warningTimer.Started ? (float)warningTimer.ElapsedRatio(MaximinusGame.gameTime) : 1f; }
      }

      /// <summary>
      /// The level turns at the middle of the animation, when the screen is darkest. By then
      /// gameplay has been held for several frames, so the cell update threads (which run only
      /// while it is not held) have finished their passes and no pass sees the gravity change
      /// half-way.
      /// </summary>
      bool rotationPending;
      bool rotationSens;

      public WorldRotator(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.WorldRotator, Rectangle.Empty, Rectangle.Empty, true, description, price, reloadTime, ratioNeededByShot, false)
      {
         rotationPending = false;
      }

      public override void Reset()
      {
         // A tool change during the animation must not lose the turn already announced.
         if (rotationPending)
            Rotate();
         base.Reset();
         launchTimer.Stop();
         warningTimer.Stop();
      }

      public override bool InhibitDirection
      {
         get { return LaunchRatio < 1f; }
      }

      public override void OnLaunch()
      {
         if (Level.Instance.TooCloseFromStartPos(Statics.mainChar.PosLevel))
         {
            warningTimer.Reset(MaximinusGame.gameTime, WarningTime);
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error, Statics.mainChar);
            return;
         }
         if (!rateOfFire.CanShoot(true))
            return;
         rateOfFire.Shoot();

         // The stick's side picks the way; at rest, the way the player faces.
         float stickX = Statics.input.CurrentDirectionAllSticks.X;
         rotationSens = Math.Abs(stickX) > 0.2f ? stickX > 0f : Statics.mainChar.VeloSens;
         rotationPending = true;
         launchTimer.Reset(MaximinusGame.gameTime, LaunchTime);
         AudioBoulder.PlaySFX(AudioBoulder.SFXID.WorldRotating, Statics.mainChar);
         base.OnLaunch();
      }

      void Rotate()
      {
         rotationPending = false;
         Level.Instance.ChangeGravity(rotationSens);
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         float ratio = LaunchRatio;
         if (rotationPending && ratio >= 0.5f)
            Rotate();

         if (ratio >= 1f && IsCurrentlyLaunched)
         {
            launchTimer.Stop();
            IsCurrentlyLaunched = false;
            Transition.Shown = false;
         }

         if (Transition.Transition > 0f)
         {
            // Darkens toward the middle of the turn, where the level changes, then clears.
            MaximinusGame.Draw2D.FullScreenOverlay(Color.Black * 0.8f * (float)Math.Sin(Math.PI * ratio) * Transition.Transition);
            // The icon makes the quarter turn the level makes.
            float rotation = MathHelper.PiOver2 * ratio * (rotationSens ? 1f : -1f);
            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, MaximinusGame.Draw2D.ScreenSize / 2f, iconRect, Color.White * Transition.Transition, rotation,
               new Vector2(iconRect.Width / 2, iconRect.Height / 2), 1f, SpriteEffects.None, 0f);
         }
      }
   }
}
