using System;
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// Rocket launcher: hold B and aim with the stick, release to fire. The rocket
   /// (PersistentEntities.ProjectileRPG) flies straight until it meets a cell that is not empty,
   /// then explodes like TNT and highlights the cells it hit.
   /// </summary>
   public class RPG : AimAndReleaseTool
   {
      /// <summary>
      /// Game time in seconds of the last rocket explosion; Level keeps mining quiet for a moment
      /// after it.
      /// </summary>
      public static double LastExplosionTime = -1000;

      /// <summary>
      /// 0 at the explosion, 1 a second later: Level fades the hit cells' highlight with it.
      /// </summary>
      public static float LastExplosionRatio
      {
         get { return Timer.Ratio(MaximinusGame.gameTime, LastExplosionTime, 1d); }
      }

      /// <summary>
      /// Cells within 1.9 cells of the hit cell: the 3x3 square around it.
      /// </summary>
      public const float ExplosionRadiusInCells = 2f;
      const float BlowbackPower = 8f;
      const float RecoilForce = 1.2f;
      const double RecoilTime = 0.2;
      /// <summary>
      /// The rocket moves in steps of at most this many pixels, so it cannot jump over a cell
      /// corner.
      /// </summary>
      const float MaxStep = 10f;

      Vector2 aimDirection = Vector2.UnitX;
      Vector2 projectileVelocity;
      Vector2 recoilDirection;
      readonly Timer recoilTimer;
      readonly Rectangle rocketRect;
      readonly List<Cell> cellsInRange = new List<Cell>();

      public RPG(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.RPG, Rectangle.Empty, Textures.Sheet.SourceRectangle("RPGLauncher"), 12f, true, description, price, reloadTime, ratioNeededByShot, false)
      {
         recoilTimer = new Timer();
         rocketRect = Textures.Sheet.SourceRectangle("RPGRocket");
      }

      public override void Reset()
      {
         base.Reset();
         recoilTimer.Stop();
      }

      public override void OnLaunch()
      {
         base.OnLaunch();
         // Without a touch of the stick the rocket goes the way the player faces.
         aimDirection = Statics.mainChar.VeloSens ? Vector2.UnitX : -Vector2.UnitX;
      }

      protected override void OnProjectileLaunch()
      {
         base.OnProjectileLaunch();

         rateOfFire.Shoot();
         AudioBoulder.PlaySFX(AudioBoulder.SFXID.RPGLaunch, Statics.mainChar);
         projectileVelocity = aimDirection * ProjectileSpeed;
         PersistentEntities.ProjectileRPG.Start(Statics.mainChar.Position + aimDirection * 20f);
         recoilDirection = aimDirection;
         recoilTimer.Reset(MaximinusGame.gameTime, RecoilTime);
      }

      protected override bool ProjectileStopped
      {
         get { return !PersistentEntities.ProjectileRPG.Alive; }
      }

      public override Vector2 PullForce
      {
         // The recoil pushes the player back from the shot, fading over RecoilTime.
         get
         {
            if (!recoilTimer.Started || recoilTimer.IsFinished(MaximinusGame.gameTime))
               return Vector2.Zero;
            return -recoilDirection * RecoilForce * (1f - (float)recoilTimer.ElapsedRatio(MaximinusGame.gameTime));
         }
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         AimAndShootLogic();

         if (status == AimAndReleaseTool.Status.Aiming && Statics.input.CurrentDirectionAllSticks.Length() > 0.3f)
            // Stick up is +Y, screen Y grows downward.
            aimDirection = Vector2.Normalize(Statics.input.CurrentDirectionAllSticks * new Vector2(1f, -1f));

         if (!Statics.mainChar.Alive)
            return;

         Vector2 charPos = noOffsetPos + cheatOffset;
         // The launcher points along the aim while in use and along the facing otherwise; aimed
         // to the left it is flipped so it is not drawn upside down.
         Vector2 pointing = Transition.Transition > 0f ? aimDirection : (veloSens ? Vector2.UnitX : -Vector2.UnitX);
         float rotation = (float)Math.Atan2(pointing.Y, pointing.X);
         MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, charPos, imageRect, Color.White, rotation,
            new Vector2(imageRect.Width / 2, imageRect.Height / 2), 1f, pointing.X < 0f ? SpriteEffects.FlipVertically : SpriteEffects.None, 0f);

         // Dotted line of sight while aiming.
         if (status == AimAndReleaseTool.Status.Aiming)
            for (int i = 1; i <= 6; i++)
               MaximinusGame.Draw2D.SpriteBatch.Draw(MaximinusGame.Draw2D.BlankTex, charPos + aimDirection * (20f + 30f * i) - Vector2.One * 2f, null,
                  Color.White * Transition.Transition * (1f - i / 7f), 0f, Vector2.Zero, 4f, SpriteEffects.None, 0f);
      }

      public override void DrawPersistentItem()
      {
         PersistentEntities.Item rocket = PersistentEntities.ProjectileRPG;

         if (Statics.UpdateGameplay)
         {
            int steps = (int)Math.Ceiling(projectileVelocity.Length() / MaxStep);
            for (int i = 0; i < steps; i++)
            {
               rocket.Position += projectileVelocity / steps;
               Cell cell = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(rocket.Position));
               if (StopsRocket(cell))
               {
                  Explode(rocket, cell);
                  return;
               }
            }
         }

         MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, CameraBoulder.Instance.WorldToScreenPos(rocket.Position), rocketRect, Color.White,
            (float)Math.Atan2(projectileVelocity.Y, projectileVelocity.X), new Vector2(rocketRect.Width / 2, rocketRect.Height / 2), 1f, SpriteEffects.None, 0f);
      }

      /// <summary>
      /// Anything but an empty cell stops the rocket: ground of any kind, a boulder, a zombie, or
      /// the border outside the level. Hidden teleports are walked through, so flown through too.
      /// </summary>
      static bool StopsRocket(Cell cell)
      {
         return (cell.BaseType != BoulderDataTypes.BaseType.Empty && cell.BaseType != BoulderDataTypes.BaseType.HiddenTeleport) ||
                cell.SolidIndex != -1 ||
                cell.AnyZombieAlive(false);
      }

      void Explode(PersistentEntities.Item rocket, Cell hitCell)
      {
         rocket.End();
         // Set first: Level.MineCell stays silent for half a second after it.
         LastExplosionTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
         AudioBoulder.PlaySFX(AudioBoulder.SFXID.RPGExplosion, Statics.mainChar);

         // The border cell is shared by every outside position, so the blast is centred on the
         // last cell inside the level that the rocket reached.
         Point center = hitCell != Level.OutOfBorderCell ? hitCell.RealPosInLevel : CameraBoulder.Instance.WorldPosToLevelPos(rocket.Position - projectileVelocity);
         CellsInExplosion(center, ExplosionRadiusInCells, cellsInRange);

         Level.Instance.ExplosionAt(rocket.Position, ExplosionRadiusInCells, BlowbackPower, cellsInRange, true);
      }
   }
}
