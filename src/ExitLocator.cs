/*
 * Shows a sliding panel with the character's distance to the level's exit cell, or in zombie mode
 * to a live zombie found by a ring search. OnLaunch spends a shot, computes Distance once, and
 * restarts the animation and a display timer. ActualDraw slides the panel with the transition,
 * plays the animation, then draws the number. The panel hides when the timer ends, or when
 * Activate sees a press after the animation. While any of the panel shows, InhibitDirection is
 * true and UpdateGameplay is false.
 */
using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   class ExitLocator : Tool
   {
      readonly Vector2 OffsetAnim = new Vector2(-34, -29) * scale;
      const float scale = 3f;
      readonly string NoZFoundMessage = "XX";

      int Distance = 0;
      Timer timer;
      readonly Rectangle background;
      readonly Rectangle label;

      /// <summary>
      /// Limits the error sound to one play per launch while the empty result stays on screen.
      /// </summary>
      bool HasSFXErrorBeenFired = false;

      static Animation2DPlayer anim;
      public static MaximinusDataTypes.Layer[] LoadingAnimLayers;

      public ExitLocator(string description, int price, float reloadTime, float ratioNeeded)
         : base(Tool.ID.ExitLocator, Rectangle.Empty, Rectangle.Empty, true, description, price, reloadTime, ratioNeeded, false)
      {
         timer = new Timer();
         background = Textures.Sheet.SourceRectangle("ExitLocatorBG");
         label = Textures.Sheet.SourceRectangle("ExitLocatorLabel");

         LoadingAnimLayers = MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.TexTools + @"ExitLocatorInGame").Layers;
         anim.PlayAnimation(new Animation2D(LoadingAnimLayers, 1f / 30, false));
      }

      public override void Reset()
      {
         base.Reset();
         Transition.ForceResetWithoutTransition(false);
      }

      public override void OnLaunch()
      {
         // Cleared before the reload check, so even a refused launch resets it.
         HasSFXErrorBeenFired = false;
         if(rateOfFire.CanShoot(true))
         {
            rateOfFire.Shoot();
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.ExitLocating, Statics.mainChar);
         }
         else
            return;

         // Straight-line distance in cells, truncated to int, from the player to the exit cell; with
         // zombies, to the nearest live zombie (-1 when none is left).
         Distance = Main.V2Zombies ? FindDistanceZombie() : (int)Utils.PointDistance(Statics.mainChar.PosLevel, Level.Instance.EndCell.RealPosInLevel);
         anim.ReplayAnimation(anim.Animation);

         base.OnLaunch();
         IsCurrentlyLaunched = true;
         // The panel stays up for the animation's length plus 4 seconds; e.g. 60 layers at 1/30 s
         // give 2 + 4 = 6 seconds.
         timer.Reset(MaximinusGame.gameTime, anim.Animation.Layers.Length * anim.Animation.FrameTime + 4f);
      }

      /// <summary>
      /// Scans square rings around the character, radius growing from 1, and returns the distance
      /// of the first live zombie met in scan order. Returns -1 if there is none. The character's
      /// own cell is not scanned.
      /// </summary>
      public static int FindDistanceZombie()
      {
         int distance = -1;
         Point charPos = Statics.mainChar.PosLevel;
         // The largest distance from the character to a level edge, so the rings can cover the
         // whole level; e.g. at (10, 5) in a 100×50 level this is max(10, 90, 5, 45) = 90.
         int maxDistance = Math.Max(Math.Max(charPos.X, Level.Instance.DataSize.X - charPos.X),
            Math.Max(charPos.Y, Level.Instance.DataSize.Y - charPos.Y));
         for(int dist = 1; distance == -1 && dist <= maxDistance; dist++)
         {
            for(int offset = -dist; distance == -1 && offset <= dist; offset++)
            {
               distance = FindDistanceZombieCell(charPos.X - dist, charPos.Y + offset);

               if(distance == -1)
                  distance = FindDistanceZombieCell(charPos.X + dist, charPos.Y + offset);
            }
            // Top and bottom rows skip the corners the side columns already checked; at dist 1
            // only offset 0 is left.
            for(int offset = -dist + 1; distance == -1 && offset <= dist - 1; offset++)
            {
               distance = FindDistanceZombieCell(charPos.X + offset, charPos.Y - dist);

               if(distance == -1)
                  distance = FindDistanceZombieCell(charPos.X + offset, charPos.Y + dist);
            }
         }

         return distance;
      }

      /// <summary>
      /// Returns the truncated Utils.PointDistance when the cell has a live zombie, else -1, which
      /// tells the ring loops to keep searching.
      /// </summary>
      static int FindDistanceZombieCell(int X, int Y)
      {
         if(Level.Instance.GetCell(X, Y).AnyZombieAlive(false))
            return (int)Utils.PointDistance(Statics.mainChar.PosLevel, new Point(X, Y));
         return -1;
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         // The timer can only hide the panel. IsCurrentlyLaunched is cleared once the panel is
         // hidden, which also disables Activate's early dismiss.
         if(Transition.Shown)
         {
            if(timer.IsFinished(MaximinusGame.gameTime))
               Transition.Shown = false;
         }
         else if(IsCurrentlyLaunched)
            IsCurrentlyLaunched = false;

         if(Transition.Transition > 0f)
         {
            MaximinusGame.Draw2D.FullScreenOverlay(Color.Black * Transition.Transition * 0.6f);

            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, MaximinusGame.Draw2D.ScreenSize / 2 + Offset,
               background, Color.White, 0f,
               new Vector2(background.Width / 2, background.Height / 2),
               scale, SpriteEffects.None, 0f);

            Vector2 pos = MaximinusGame.Draw2D.ScreenSize / 2 + Offset + OffsetAnim;

            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, pos - (Main.V2Zombies ? Vector2.UnitY * 6 : Vector2.Zero),
               label, Color.White * 0.95f, 0f,
               new Vector2(label.Width / 2, label.Height / 2),
               scale, SpriteEffects.None, 0f);

            pos += Vector2.UnitY * 20;
            if(Transition.Transition == 1f && !anim.IsFinished)
               anim.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch,
                  pos + (Main.V2Zombies ? Vector2.UnitY * 13 : Vector2.Zero), null, 1f, 0f, SpriteEffects.None, 0f, Color.White * 0.95f, scale);

            if(anim.IsFinished)
            {
               // Only zombie mode can yield -1, so exit mode always reaches the digits.
               if(Main.V2Zombies && Distance == -1)
               {
                  if(!HasSFXErrorBeenFired)
                  {
                     HasSFXErrorBeenFired = true;
                     AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error, Statics.mainChar);
                  }

                  MaximinusGame.Draw2D.DrawString(NoZFoundMessage, pos - new Vector2(26, 15),
                     Color.White, 2f);
               }
               else
               {
                  CustomDigits.Draw(Distance, pos + (Main.V2Zombies ? Vector2.UnitY * 12 : Vector2.Zero), Color.White * 0.95f,
                     5f);
               }
            }
         }
      }

      public override bool InhibitDirection
      {
         get { return Transition.Transition > 0f; }
      }

      Vector2 Offset
      {
         // The panel is drawn at scale 3, so its half-height is 1.5h for sheet height h. At
         // Transition 0 its centre is at screen height + 1.5h, with the top edge on the screen's
         // bottom; at 1 it is at screen height - 1.5h, with the bottom edge on the screen's
         // bottom.
         get { return Vector2.UnitY * (MaximinusGame.Draw2D.ScreenSize.Y / 2 + scale * MathHelper.Lerp(background.Height / 2, -background.Height / 2, Transition.Transition)); }
      }

      public override void Activate(Maximinus.Utils.Input.PressOrRelease pressOrRelease)
      {
         // A press dismisses the panel early, but only during a launch whose animation has
         // finished.
         if(Transition.Shown && IsCurrentlyLaunched && anim.IsFinished && pressOrRelease == Maximinus.Utils.Input.PressOrRelease.Press)
            Transition.Shown = false;

         base.Activate(pressOrRelease);
      }

      public static bool UpdateGameplay
      {
         get { return Tool.Tools[(int)Tool.ID.ExitLocator].Transition.Transition == 0f; }
      }
   }
}
