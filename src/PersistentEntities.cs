/*
 * Holds the single static instances of items that outlive the tool that started them: TNT,
 * parachute, RPG projectile, elevator builder and elevator cabin. LoadContent must run before
 * ResetLevel or DrawAll, since it creates every Item. DrawAll's below-character pass clears
 * PullForce, syncs the fuse loop with the TNT, advances the builder and draws the other live items
 * through their tools. Its above-character pass spawns, draws and moves the cabin.
 * Elevator.OnProjectileLaunch seeds the builder fields, and both passes read Elevator's static
 * direction and reach.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;

namespace Boulder
{
   class PersistentEntities
   {
      /// <summary>
      /// Seconds between two laid elevator cells; doubled, it is also how long the red catch pulse
      /// lasts.
      /// </summary>
      const float ElevatorBuilderTime = 0.33f;
      /// <summary>
      /// Frame of the last drop from the cabin, checked against a 30-frame cooldown; with a frame
      /// counter starting at 0, 0 - (-100) = 100 &gt; 30, so the first catch is not blocked.
      /// </summary>
      public static int DroppedFromElevatorAt = -100;
      public static int TntExplosionFrame = 0;

      public static Item TNT;
      public static Item Parachute;
      public static Item ProjectileRPG;
      public static Item ElevatorBuilder;
      public static Item ElevatorCabin;

      /// <summary>
      /// Next cell the builder will try to convert; null means nothing is left to build.
      /// </summary>
      public static Cell ElevatorBuilderCell;
      /// <summary>
      /// Last converted cell; it gets linked to the next one, so the chain is doubly linked through
      /// ElevatorCellPrevious and ElevatorCellNext.
      /// </summary>
      public static Cell ElevatorBuilderPreviousCell;
      public static int ElevatorBuilderCellCounter;

      /// <summary>
      /// While true the cabin follows the character's WantedDirection instead of moving towards the
      /// character.
      /// </summary>
      public static bool ElevatorHasCatchedCharacter;
      public static Timer ElevatorCatchChange;

      /// <summary>
      /// The cabin is left out because the above-character pass handles it.
      /// </summary>
      static List<Item> SingleItemsBelowChar;
      public class Item
      {
         public Vector2 Position;
         public bool Alive;
         public Timer IgnitedTimer;
         public readonly int toolID;
         readonly float duration;

         public Item(Tool.ID toolID, float duration)
         {
            Position = Vector2.Zero;
            Alive = false;
            IgnitedTimer = new Timer(true);

            this.duration = duration;
            this.toolID = (int)toolID;
         }

         public void Start(Vector2 newPos)
         {
            Position = newPos;
            Alive = true;
            // Restarting the timer serves as the builder's step tick and as the cabin's fade-in
            // alpha.
            IgnitedTimer.Reset(MaximinusGame.gameTime, duration);
         }

         public void End()
         {
            Alive = false;
            IgnitedTimer.Stop();
         }
      }

      public static Rectangle ElevatorCabinTex;
      public static Vector2 PullForce;

      public static void LoadContent()
      {
         TNT = new Item(Tool.ID.TNT, Dynamite.AnimationTime);
         Parachute = new Item(Tool.ID.Parachute, 0f);
         ProjectileRPG = new Item(Tool.ID.RPG, 1f);
         ElevatorCabin = new Item(Tool.ID.Elevator, 0.2f);
         // Both elevator items carry Tool.ID.Elevator, which sends ElevatorBuilder into the build
         // step in DrawAll instead of a tool draw.
         ElevatorBuilder = new Item(Tool.ID.Elevator, ElevatorBuilderTime);
         ElevatorBuilderCell = null;
         SingleItemsBelowChar = new List<Item>()
         {
            TNT, Parachute, ProjectileRPG, ElevatorBuilder
         };
         ElevatorCabinTex = Textures.Sheet.SourceRectangle("ElevatorCabin");
         ElevatorHasCatchedCharacter = false;
         ElevatorCatchChange = new Timer();
      }

      public static void ResetLevel()
      {
         foreach(Item item in SingleItemsBelowChar)
            item.End();
         ElevatorBuilderCell = null;
         ElevatorCabin.End();
         ElevatorHasCatchedCharacter = false;
      }

      /// <summary>
      /// Checks the 3×3 block around the cell, but only the half facing the build direction plus
      /// the cell's own row or column. Building Up tests y ≤ 0, which skips the row behind that
      /// holds the chain's own previous cell; any elevator ahead, beside or on the cell stops the
      /// build.
      /// </summary>
      static bool NoElevatorCloseTo(Cell current)
      {
         for(int x = -1; x <= 1; x++)
            for(int y = -1; y <= 1; y++)
            {
               bool doTest = true;
               switch(Elevator.direction)
               {
                  case Elevator.Direction.Up: doTest = y <= 0; break;
                  case Elevator.Direction.Down: doTest = y >= 0; break;
                  case Elevator.Direction.Right: doTest = x >= 0; break;
                  case Elevator.Direction.Left: doTest = x <= 0; break;
               }

               if(doTest
                  && Level.Instance.GetCell(current.RealPosInLevel.X + x, current.RealPosInLevel.Y + y).BaseType == BoulderDataTypes.BaseType.Elevator)
                  return false;
            }

         return true;
      }

      public static void DrawAll(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset, bool drawAboveChar)
      {
         if(!drawAboveChar)
         {
            PullForce = Vector2.Zero;
            AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.Fuse] = TNT.Alive;
         }

         if(!drawAboveChar)
         {
            foreach(Item item in SingleItemsBelowChar)
               if(item.Alive)
               {
                  // The builder takes one step each time its timer expires instead of drawing.
                  if(item.toolID == (int)Tool.ID.Elevator)
                  {
                     if(item.IgnitedTimer.IsFinished(MaximinusGame.gameTime))
                     {
                        if(ElevatorBuilderCell != null)
                        {
                           // A step needs a living character and a non-Obsidian cell with
                           // SolidIndex -1 and no nearby elevator. The first failing cell ends the
                           // builder; built Up from (5, 10), it converts (5, 10), then (5, 9) 0.33
                           // seconds later, and so on.
                           if(Statics.mainChar.Alive &&
                              ElevatorBuilderCell.BaseType != BoulderDataTypes.BaseType.Obsidian &&
                              NoElevatorCloseTo(ElevatorBuilderCell) &&
                              ElevatorBuilderCell.SolidIndex == -1)
                           {
                              ElevatorBuilderCell.Destroy(true, true);
                              ElevatorBuilderCell.BaseType = BoulderDataTypes.BaseType.Elevator;
                              ElevatorBuilderCell.ElevatorCellPrevious = ElevatorBuilderPreviousCell;
                              if(ElevatorBuilderPreviousCell != null)
                                 ElevatorBuilderPreviousCell.ElevatorCellNext = ElevatorBuilderCell;
                              ElevatorBuilderCellCounter++;
                              ElevatorBuilderPreviousCell = ElevatorBuilderCell;
                              // The next cell is one step along Elevator.direction, read again at
                              // every step.
                              ElevatorBuilderCell = Level.Instance.GetCell(ElevatorBuilderCell.RealPosInLevel.X + Math.Sign(Elevator.Directions[(int)Elevator.direction].X),
                                 ElevatorBuilderCell.RealPosInLevel.Y + Math.Sign(Elevator.Directions[(int)Elevator.direction].Y));

                              item.Start(Vector2.Zero);
                           }
                           else
                              item.End();
                        }
                        else
                           item.End();
                     }
                  }
                  else
                     Tool.Tools[item.toolID].DrawPersistentItem();
               }
         }
         else
         {
            if(!ElevatorCabin.Alive)
            {
               if(Statics.mainChar.Alive)
               {
                  Cell elevatorCell = null;
                  float nearestDistance = -1;
                  // Picks the elevator cell within two cells of the character whose centre is
                  // closest to the character's world position.
                  for(int x = -2; x <= 2; x++)
                  {
                     for(int y = -2; y <= 2; y++)
                     {
                        Cell c = Level.Instance.GetCell(Statics.mainChar.PosLevel.X + x, Statics.mainChar.PosLevel.Y + y);
                        if(c.BaseType == BoulderDataTypes.BaseType.Elevator)
                        {
                           float cellDistance = Vector2.Distance(Statics.mainChar.Position, CameraBoulder.Instance.LevelPosToWorldPos(c.RealPosInLevel) + Vector2.One * Statics.MapCellSize / 2);
                           if(nearestDistance == -1 || cellDistance < nearestDistance)
                           {
                              elevatorCell = c;
                              nearestDistance = cellDistance;
                           }
                        }
                     }
                  }

                  if(elevatorCell != null)
                  {
                     // The chain is walked from that cell in a random first direction, then the
                     // other.
                     bool searchDir = Utils.RandomBool;
                     bool ended = false;
                     Cell shorterWayEnd = null;
                     int length = -1;

                     for(int i = 0; !ended && i <= 1; i++)
                     {
                        int wayLength = 0;
                        Cell lastCellInReach = elevatorCell;
                        Cell nextCell = elevatorCell.ElevatorCell(searchDir);
                        while(!ended && nextCell != null)
                        {
                           // A cell more than indicatorCellsCount - 1 cells from the start on
                           // either axis ends both walks at once, and that first out-of-reach cell
                           // becomes the spawn point.
                           ended = Math.Abs(elevatorCell.RealPosInLevel.X - nextCell.RealPosInLevel.X) > Elevator.indicatorCellsCount.X - 1 ||
                              Math.Abs(elevatorCell.RealPosInLevel.Y - nextCell.RealPosInLevel.Y) > Elevator.indicatorCellsCount.Y - 1;
                           if(!ended)
                           {
                              lastCellInReach = nextCell;
                              nextCell = nextCell.ElevatorCell(searchDir);
                           }
                           else
                              elevatorCell = nextCell;
                           wayLength++;
                        }

                        // A walk that stays in reach keeps its last cell if it was shorter, so
                        // with both ends in reach the cabin starts at the nearer end.
                        if(!ended)
                        {
                           if(length == -1 || wayLength < length)
                           {
                              length = wayLength;
                              shorterWayEnd = lastCellInReach;
                           }

                           searchDir = !searchDir;
                        }
                     }

                     Cell spawnCell = ended ? elevatorCell : shorterWayEnd;

                     // End cells move one cell inward, and a cell still missing a link is
                     // rejected. In a two-cell chain A-B, A steps to B, B has no next, so no cabin
                     // spawns; a chain needs at least three cells.
                     if(spawnCell.ElevatorCellNext == null)
                        spawnCell = spawnCell.ElevatorCellPrevious;
                     else if(spawnCell.ElevatorCellPrevious == null)
                        spawnCell = spawnCell.ElevatorCellNext;
                     if(spawnCell != null)
                     {
                        if(spawnCell.ElevatorCellNext == null || spawnCell.ElevatorCellPrevious == null)
                           spawnCell = null;
                     }

                     if(spawnCell != null)
                     {
                        Vector2 initialSpawn = CameraBoulder.Instance.LevelPosToWorldPos(spawnCell.RealPosInLevel) + Vector2.One * Statics.MapCellSize / 2;
                        ElevatorCabin.Start(initialSpawn);
                     }
                  }
               }
            }
            else
            {
               if(!Statics.mainChar.Alive)
               {
                  ElevatorCabin.End();
                  return;
               }

               if(ElevatorCatchChange.Started && ElevatorCatchChange.IsFinished(MaximinusGame.gameTime))
                  ElevatorCatchChange.Stop();

               Color colortint = ElevatorCatchChange.Started
                  ? Utils.LerpColor(Color.White, Color.Red, Utils.PulsingRatio(ElevatorCatchChange, 3f))
                  : Color.White;
               MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture,
                        CameraBoulder.Instance.WorldToScreenPos(ElevatorCabin.Position),
                        ElevatorCabinTex, colortint * (float)ElevatorCabin.IgnitedTimer.ElapsedRatio(MaximinusGame.gameTime), 0f,
                        new Vector2(ElevatorCabinTex.Width / 2, ElevatorCabinTex.Height / 2), 1f, SpriteEffects.None, 0f);

               bool found = false;
               // The cabin ends as soon as no elevator cell lies within two cells of the
               // character.
               for(int x = -2; !found && x <= 2; x++)
               {
                  for(int y = -2; !found && y <= 2; y++)
                  {
                     Cell c = Level.Instance.GetCell(Statics.mainChar.PosLevel.X + x, Statics.mainChar.PosLevel.Y + y);

                     if(c.BaseType == BoulderDataTypes.BaseType.Elevator)
                        found = true;
                  }
               }

               if(!found)
               {
                  ElevatorCabin.End();
                  return;
               }

               Cell currentCabinCell = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(ElevatorCabin.Position));

               if(currentCabinCell != null)
               {
                  if(currentCabinCell.BaseType == BoulderDataTypes.BaseType.Elevator)
                  {
                     Cell destinationCell = currentCabinCell.ElevatorCellNext != null ? currentCabinCell.ElevatorCellNext : currentCabinCell.ElevatorCellPrevious;
                     if(destinationCell != null)
                     {
                        // The neighbour link sets the axis: the same column means vertical, so the
                        // cabin only moves along the chain.
                        bool vertical = currentCabinCell.RealPosInLevel.X == destinationCell.RealPosInLevel.X;

                        bool charOnPositiveSide = vertical ? Statics.mainChar.Position.Y > ElevatorCabin.Position.Y :
                           Statics.mainChar.Position.X > ElevatorCabin.Position.X;

                        Vector2 distanceToChar = Statics.mainChar.Position - ElevatorCabin.Position;

                        Vector2 cabinPosBeforeChange = ElevatorCabin.Position;
                        if(!ElevatorHasCatchedCharacter)
                        {
                           // A catch needs more than 30 frames since the last drop and a distance
                           // under 15 world units.
                           if(MaximinusGame.CurrentFrame - DroppedFromElevatorAt > 30 && distanceToChar.Length() < 15f)
                           {
                              AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
                              ElevatorHasCatchedCharacter = true;
                              ElevatorCatchChange.Reset(MaximinusGame.gameTime, ElevatorBuilderTime * 2);
                           }
                           // Uncaught, the cabin steps towards the character's side along the
                           // chain axis by 5 units times clampRatio of the axis distance over 50.
                           ElevatorCabin.Position += (vertical ? Vector2.UnitY : Vector2.UnitX)
                              * (charOnPositiveSide ? 1 : -1) * 5 * Utils.clampRatio((vertical ? Math.Abs(distanceToChar.Y) : Math.Abs(distanceToChar.X)) / 50f);
                        }
                        else
                            ElevatorCabin.Position += (vertical ? Vector2.UnitY * Statics.mainChar.WantedDirection.Y * -1 : Vector2.UnitX * Statics.mainChar.WantedDirection.X) * 10;

                        Cell newCell = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(ElevatorCabin.Position));
                        // The move is undone when gameplay is paused, the current tool inhibits
                        // direction, or the new cell is not an elevator linked both ways, which
                        // keeps the cabin on interior chain cells.
                        if(!Statics.UpdateGameplay || Tool.Current.InhibitDirection || newCell.BaseType != BoulderDataTypes.BaseType.Elevator ||
                           newCell.ElevatorCellNext == null || newCell.ElevatorCellPrevious == null)
                           ElevatorCabin.Position = cabinPosBeforeChange;
                     }
                  }
               }
            }
         }
      }
   }
}
