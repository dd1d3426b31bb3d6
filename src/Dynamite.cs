using System;
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// TNT: B drops a lit stick in the player's cell; after the fuse it blows up every cell in its
   /// radius (paying their minerals), kills the player inside and blows him back near it.
   /// </summary>
   public class Dynamite : Tool
   {
      /// <summary>
      /// Fuse length in seconds; PersistentEntities.TNT times it.
      /// </summary>
      public static readonly float AnimationTime = 3f;
      /// <summary>
      /// Cells within 2.9 cells (ExplosionTest's margin) of the stick are hit: the 5x5 square
      /// around it (its corners are 2.83 away), nothing 3 cells out.
      /// </summary>
      public const float ExplosionRadiusInCells = 3f;
      const float BlowbackPower = 12f;

      /// <summary>
      /// The cell the stick lies in. Kept as a cell rather than a position, so the stick stays
      /// on it when the world rotates.
      /// </summary>
      Cell anchorCell;
      readonly List<Cell> cellsInRange = new List<Cell>();

      public Dynamite(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.TNT, Rectangle.Empty, Textures.Sheet.SourceRectangle("Dynamite"), true, description, price, reloadTime, ratioNeededByShot, false)
      {}

      public override void OnLaunch()
      {
         // Only one stick burns at a time: there is a single TNT item. The gauge is asked first,
         // so a press while the stick burns (the gauge refills with the fuse) flashes it.
         if (!rateOfFire.CanShoot(true) || PersistentEntities.TNT.Alive)
            return;
         rateOfFire.Shoot();

         anchorCell = Level.Instance.GetCell(Statics.mainChar.PosLevel);
         CellsInExplosion(anchorCell.RealPosInLevel, ExplosionRadiusInCells, cellsInRange);
         // The level pulses these cells while the fuse burns.
         foreach (Cell cell in cellsInRange)
            cell.IsInRangeOfTntExplosion = true;

         // Not marked as launched: the burning item is the state, and every press reaches here.
         PersistentEntities.TNT.Start(StickWorldPos);
      }

      Vector2 StickWorldPos
      {
         get { return CameraBoulder.Instance.LevelPosToWorldPos(anchorCell.RealPosInLevel) + Vector2.One * Statics.MapCellSize / 2f; }
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         // The stick is in the hand only while none is burning on the ground.
         if (!PersistentEntities.TNT.Alive)
            base.ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
      }

      public override void DrawPersistentItem()
      {
         PersistentEntities.Item tnt = PersistentEntities.TNT;
         tnt.Position = StickWorldPos;

         // The fuse only goes off while the game runs, not under a menu or the shop.
         if (Statics.UpdateGameplay && tnt.IgnitedTimer.IsFinished(MaximinusGame.gameTime))
         {
            tnt.End();
            // Level.MineCell stays silent on this frame: one blast, not one mining sound per cell.
            PersistentEntities.TntExplosionFrame = MaximinusGame.CurrentFrame;
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.TNTExplosion, Statics.mainChar);
            Level.Instance.ExplosionAt(tnt.Position, ExplosionRadiusInCells, BlowbackPower, cellsInRange, false);
            cellsInRange.Clear();
            return;
         }

         // The stick flashes red faster as the fuse burns down.
         float burnt = (float)tnt.IgnitedTimer.ElapsedRatio(MaximinusGame.gameTime);
         Color color = Utils.LerpColor(Color.White, Color.Red, MaximinusGame.PulsingRatio(MaximinusGame.gameTime, MathHelper.Lerp(0.5f, 0.1f, burnt)));
         MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, CameraBoulder.Instance.WorldToScreenPos(tnt.Position), imageRect, color, 0f,
            new Vector2(imageRect.Width / 2, imageRect.Height / 2), 1f, SpriteEffects.None, 0f);
      }
   }
}
