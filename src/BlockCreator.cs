/*
 * Lets the player turn one empty cell from a fixed ring around the character into solid ground.
 * OnLaunch preselects the cell two columns away on the VeloSens side. ActualDraw runs the aiming
 * logic each frame, draws the ring with white or red markers, and moves the selection to the ring
 * cell the stick points at. OnProjectileLaunch converts the selected cell if CanCreate accepts it.
 * The selection is stored as a level cell, not an offset, so ActualDraw drops it once the
 * character has moved and the cell is off the ring.
 */
using System;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BoulderDataTypes;

namespace Boulder
{
   class BlockCreator : AimAndReleaseTool
   {
      /// <summary>
      /// Cell a shot would convert; null means nothing is selected and a shot does nothing.
      /// </summary>
      Cell SelectedCell = null;
      /// <summary>
      /// The 12 border cells of the 5×5 square centred on the character, without its four corners;
      /// only these cells can be selected.
      /// </summary>
      static readonly System.Collections.Generic.List<Point> Offsets = new System.Collections.Generic.List<Point>()
      {
         new Point(-1, -2),
         new Point( 0, -2),
         new Point( 1, -2),

         new Point(-2, -1),
         new Point( 2, -1),
         new Point(-2,  0),
         new Point( 2,  0),
         new Point(-2,  1),
         new Point( 2,  1),

         new Point(-1, 2),
         new Point( 0, 2),
         new Point( 1, 2)
      };

      public BlockCreator(string description, int price, float reloadTime, float ratioNeededByShot)
         : base(Tool.ID.BlockCreator, Rectangle.Empty, Rectangle.Empty, 0f, false, description, price, reloadTime, ratioNeededByShot, false)
      {}

      public override void OnLaunch()
      {
         base.OnLaunch();

         // Picks offset (2, 0) when VeloSens is true, otherwise (-2, 0); both are in Offsets, so
         // the preselection survives the ring check in ActualDraw.
         SelectedCell = Level.Instance.GetCell(Statics.mainChar.PosLevel.X + 2 * (Statics.mainChar.VeloSens? 1: -1), Statics.mainChar.PosLevel.Y);
      }

      protected override void OnProjectileLaunch()
      {
         base.OnProjectileLaunch();

         if(SelectedCell != null)
         {
            if(CanCreate(SelectedCell))
            {
               AudioBoulder.PlaySFX(AudioBoulder.SFXID.BlockCreating, Statics.mainChar);
               rateOfFire.Shoot();
               // Only reached when CanCreate holds, so the reload is spent only on a real
               // creation; a refused shot just plays the error sound.
               SelectedCell.BaseType = BoulderDataTypes.BaseType.Solid;
               SelectedCell.Scale = 0f;
            }
            else
               AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error, Statics.mainChar);
         }
      }

      public override void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         AimAndShootLogic();

         // The tool has no projectile phase, so these states are reset to None at once and the
         // tool is idle again the frame it fires.
         if(status == AimAndReleaseTool.Status.Shooting ||
            status == AimAndReleaseTool.Status.AfterProjectileStopped)
            status = AimAndReleaseTool.Status.None;

         if(Transition.Transition > 0f)
         {
            Point mainCharPos = Statics.mainChar.PosLevel;
            // Stick lengths of 0.3 or less are ignored, so the selection only moves on a
            // deliberate push.
            bool isAiming = (status == AimAndReleaseTool.Status.Aiming && (Statics.input.CurrentDirectionAllSticks.Length() > 0.3f));
            // Y is negated so the stick angle is measured in the same frame as the level offsets
            // it is compared with below.
            double aimingRad = isAiming? Maximinus.MyMath.AngleRadFromVectorNorm(Vector2.Normalize(Statics.input.CurrentDirectionAllSticks * new Vector2(1f, -1f))): 0d;

            foreach(Point offset in Offsets)
            {
               Point levelPos = new Point(mainCharPos.X + offset.X, mainCharPos.Y + offset.Y);
               Cell current = Level.Instance.GetCell(levelPos);
               Vector2 screenPos = CameraBoulder.Instance.LevelPosToScreenPos(levelPos);
               if(current != Level.OutOfBorderCell)
               {
                  Color color = Color.White * Transition.Transition;
                  if(!CanCreate(current))
                     color = Color.Red * Transition.Transition;

                  MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, screenPos, Level.whiteMarker,
                                                                color * 0.6f);

                  double offsetRad = Maximinus.MyMath.AngleRadFromVectorNorm(Vector2.Normalize(new Vector2(offset.X, offset.Y)));
                  // Ring offsets are at least about 26.6° apart, e.g. (2, 0) at 0° and (2, 1) at
                  // atan(1/2). A 12° tolerance therefore matches at most one offset.
                  if(isAiming && Math.Abs(offsetRad - aimingRad) < MathHelper.ToRadians(12))
                  {
                     Cell lastOne = SelectedCell;
                     SelectedCell = current;
                     if(SelectedCell != lastOne)
                        AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
                  }
               }

               if(SelectedCell != null)
               {
                  // Recomputes the selection's offset from the current position. After a one-cell
                  // step right, a selection at (2, 0) becomes (1, 0), which is not in Offsets, so
                  // it is cleared.
                  Point offsetFromMainChar = new Point(SelectedCell.RealPosInLevel.X - mainCharPos.X, SelectedCell.RealPosInLevel.Y - mainCharPos.Y);
                  if(!Offsets.Contains(offsetFromMainChar))
                     SelectedCell = null;
               }
               if(SelectedCell == Level.OutOfBorderCell)
                  SelectedCell = null;
            }

            // The selection highlight appears only once the transition has fully completed.
            if(SelectedCell != null && Transition.Transition == 1f)
               MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                                                             CameraBoulder.Instance.LevelPosToScreenPos(SelectedCell.RealPosInLevel),
                                                             Textures.Sheet.SourceRectangle(Level.cellSelectedIndex),
                                                             CanCreate(SelectedCell)? Color.White: Color.Red);
         }
      }

      /// <summary>
      /// Accepts a cell whose BaseType is Null and SolidIndex is -1. Its centre (world position
      /// plus half a cell on each axis) must also be more than 80 world units from
      /// SpecialItem.DoorShopPos.
      /// </summary>
      bool CanCreate(Cell c)
      {
         return c.BaseType == BoulderDataTypes.BaseType.Null &&
                c.SolidIndex == -1 &&
                Vector2.Distance(SpecialItem.DoorShopPos, (CameraBoulder.Instance.LevelPosToWorldPos(c.RealPosInLevel) + Vector2.One * Statics.MapCellSize / 2f)) > 80f;
      }
   }
}
