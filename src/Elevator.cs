/*
 * Lets the player choose one of four directions and hands an elevator build off to
 * PersistentEntities. ActualDraw turns the stick into a Direction, selects the neighbour cell on
 * that side and draws a preview line. OnProjectileLaunch seeds PersistentEntities' builder fields
 * with that cell and starts the builder item, which lays cells over later frames. direction and
 * indicatorCellsCount are static because PersistentEntities reads them while building and while
 * placing the cabin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder
{
   class Elevator : AimAndReleaseTool
   {
      public enum Direction : int
      {
         Down = 0,
         Up,
         Left,
         Right
      }

      /// <summary>
      /// Indexed by (int)Direction, so the order must stay Down, Up, Left, Right; +Y points down in
      /// level space.
      /// </summary>
      public static readonly Vector2[] Directions = new Vector2[] { Vector2.UnitY, -Vector2.UnitY, -Vector2.UnitX, Vector2.UnitX };
      public static Direction direction;
      Cell SelectedCell = null;
      public static Point indicatorCellsCount;

      public Elevator(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.Elevator, Rectangle.Empty, Rectangle.Empty, 0f, false, description, price, reloadTime, ratioNeededByShot, false)
      {
         // Half the screen measured in cells, e.g. a 1280×720 screen with 40-unit cells gives (16,
         // 9). It sets the preview length here and the cabin's reach in PersistentEntities.
         indicatorCellsCount = new Point((int)(MaximinusGame.Draw2D.ScreenSize.X / 2f / Statics.MapCellSize), (int)(MaximinusGame.Draw2D.ScreenSize.Y / 2f / Statics.MapCellSize));
         SelectedCell = null;
      }

      public override void OnLaunch()
      {
         base.OnLaunch();
         direction = Direction.Up;
      }

      protected override void OnProjectileLaunch()
      {
         base.OnProjectileLaunch();

         if(SelectedCell != null)
         {
            rateOfFire.Shoot();
            PersistentEntities.ElevatorBuilderCell = SelectedCell;
            PersistentEntities.ElevatorBuilderPreviousCell = null;
            PersistentEntities.ElevatorBuilderCellCounter = 0;
            // Only the start cell is set here. Each step is checked in PersistentEntities.DrawAll,
            // which may stop at the very first cell.
            PersistentEntities.ElevatorBuilder.Start(Vector2.Zero);
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.DoorChange, Statics.mainChar);
         }
      }

      public override bool InhibitActivateBis
      {
         get { return PersistentEntities.ElevatorBuilder.Alive; }
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         AimAndShootLogic();

         if(status == AimAndReleaseTool.Status.Shooting ||
            status == AimAndReleaseTool.Status.AfterProjectileStopped)
            status = AimAndReleaseTool.Status.None;

         if(Transition.Transition > 0f)
         {
            if(status == AimAndReleaseTool.Status.Aiming && (Statics.input.CurrentDirectionAllSticks.Length() > 0.3f))
            {
               Direction lastDirection = direction;
               Vector2 inputDirection = Vector2.Normalize(Statics.input.CurrentDirectionAllSticks * new Vector2(1f, -1f));
               // The larger axis wins and a tie goes to vertical; e.g. a flipped input of (0.8,
               // -0.6) gives Right, and (0.5, -0.5) gives Up.
               if(Math.Abs(inputDirection.X) > Math.Abs(inputDirection.Y))
                  direction = inputDirection.X > 0 ? Direction.Right : Direction.Left;
               else
                  direction = inputDirection.Y > 0 ? Direction.Down : Direction.Up;
               if(direction != lastDirection)
                  AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
            }

            // Math.Sign turns the unit direction into a one-cell step, so the selection is the
            // adjacent cell and is recomputed every frame as the character moves.
            SelectedCell = Level.Instance.GetCell(new Point(Statics.mainChar.PosLevel.X + Math.Sign(Directions[(int)direction].X), Statics.mainChar.PosLevel.Y + Math.Sign(Directions[(int)direction].Y)));
            Vector2 drawPos = CameraBoulder.Instance.LevelPosToScreenPos(SelectedCell.RealPosInLevel);
            // Draws the count minus one markers, starting on the selected cell; e.g. with
            // indicatorCellsCount.X of 16, a horizontal line has 15 markers.
            for(int i = 0; i < ((direction == Direction.Left || direction == Direction.Right)? indicatorCellsCount.X: indicatorCellsCount.Y) -1; i++)
            {
               MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, drawPos, Level.whiteMarker, Color.White * Transition.Transition * 0.6f);
               drawPos += Statics.MapCellSize * Directions[(int)direction];
            }
         }
      }
   }
}
