using System;
using System.Collections.Generic;
using Maximinus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boulder
{
   /// <summary>
   /// A tool the player can buy in the shop, pick in the ring of GUI.ToolList and use with B. The
   /// tool itself never updates: the character draws it twice a frame (below and above itself)
   /// and the tool runs its per-frame logic from the draw pass it belongs to, as the existing
   /// tools do in ActualDraw.
   /// </summary>
   public class Tool
   {
      /// <summary>
      /// Slot i of the ring is cast straight to ID, so this order is the ring order: None is the
      /// centre and slots 1..8 follow.
      /// </summary>
      public enum ID : int
      {
         None = 0,
         TNT,
         RPG,
         Parachute,
         WorldRotator,
         BlockCreator,
         Elevator,
         ExitLocator,
         Jetpack
      }

      #region STATICS
      /// <summary>
      /// Indexed by ID; the None entry is a real tool that does nothing, so Current is never null.
      /// </summary>
      public static Tool[] Tools;
      public static Tool Current;
      /// <summary>
      /// The pickaxe is always held and drawn beside the current tool; it is not in Tools, as it
      /// is neither sold nor picked in the ring.
      /// </summary>
      public static Tool PickAxle;

      /// <summary>
      /// Shop names, indexed by ID like Tools.
      /// </summary>
      static readonly string[] Names = new string[]
      {
         "",
         "TNT",
         "RPG",
         "PARACHUTE",
         "WORLD ROTATOR",
         "BLOCK CREATOR",
         "ELEVATOR",
         Main.V2Zombies ? "ZOMBIE LOCATOR" : "EXIT LOCATOR",
         "JETPACK"
      };

      public static void LoadContent()
      {
         Tools = new Tool[Enum.GetValues(typeof(ID)).Length];
         Tools[(int)ID.None] = new Tool(ID.None, Rectangle.Empty, Rectangle.Empty, false, "", 0, 0f, 0f, false);
         Tools[(int)ID.TNT] = new Dynamite("Press B to drop a lit stick, then run.\nIt blasts every cell around it and pays their minerals.", 300, 3f, 1f);
         Tools[(int)ID.RPG] = new RPG("Hold B and aim with the stick, release to fire.\nThe rocket explodes on the first thing it hits.", 800, 6f, 1f / 3f);
         Tools[(int)ID.Parachute] = new Parachute("Hold B while falling to open it.\nIt slows the fall down to a safe landing.", 200, 0f, 0f);
         Tools[(int)ID.WorldRotator] = new WorldRotator("Press B to turn the whole mine a quarter turn,\nthe way the stick points. Not inside the SHOP area.", 1000, 5f, 1f);
         Tools[(int)ID.BlockCreator] = new BlockCreator("Hold B and aim at a cell around you,\nrelease to build a block there.", 400, 2f, 0.5f);
         Tools[(int)ID.Elevator] = new Elevator("Hold B and aim, release to lay an elevator track.\nStep on the track to call its cabin.", 600, 4f, 1f);
         Tools[(int)ID.ExitLocator] = new ExitLocator(Main.V2Zombies ? "Press B to see how many cells away\nthe nearest zombie is." : "Press B to see how many cells away\nthe exit is.", 150, 10f, 1f);
         Tools[(int)ID.Jetpack] = new Jetpack("Hold B to fly up for as long as\nthe gauge lasts.", 1200, 6f, 0.01f);
         PickAxle = new PickAxleTool();

         ChangeTool(ID.None);

         // The persistent items read tool statics (Dynamite.AnimationTime) and are driven through
         // Tools, so they come after every tool exists.
         PersistentEntities.LoadContent();
      }

      public static void ChangeTool(ID id)
      {
         // The old tool drops whatever it was doing (aim, hold, panel); effects already left in
         // the world, such as a burning TNT, are persistent items and go on.
         if (Current != null && Current.Id != id)
            Current.Reset();
         Current = Tools[(int)id];
         if (GUI.Instance != null)
            GUI.Instance.ChangeCurrentTool_OldMenuBag(Current.iconRect);
      }

      /// <summary>
      /// A new life or a new level: every tool is idle and every gauge full.
      /// </summary>
      public static void ResetAll()
      {
         foreach (Tool tool in Tools)
         {
            tool.Reset();
            tool.rateOfFire.Reset();
         }
         PickAxle.Reset();
      }

      /// <summary>
      /// Fills cells (cleared first) with the cells that an explosion of this radius centred on
      /// center reaches, by Level.ExplosionTest's rule.
      /// </summary>
      protected static void CellsInExplosion(Point center, float radiusInCells, List<Cell> cells)
      {
         int reach = (int)Math.Ceiling(radiusInCells);
         cells.Clear();
         for (int x = center.X - reach; x <= center.X + reach; x++)
            for (int y = center.Y - reach; y <= center.Y + reach; y++)
               if (Level.ExplosionTest(x, y, center, radiusInCells))
                  cells.Add(Level.Instance.GetCell(x, y));
      }
      #endregion

      #region MEMBERS
      public readonly ID Id;
      public readonly string Name;
      public readonly string Description;
      public readonly int Price;
      /// <summary>
      /// 128x128 icon (Shop.IconSize) in Textures.Sheet, shown in the shop, the ring and the B
      /// hint.
      /// </summary>
      public Rectangle iconRect;
      /// <summary>
      /// The tool as held by the character, drawn by ActualDraw; Empty for tools that draw
      /// themselves another way.
      /// </summary>
      protected readonly Rectangle imageRect;
      public readonly RateOfFire rateOfFire;
      /// <summary>
      /// Shown while the tool is in use (aim markers, the exit locator panel...).
      /// </summary>
      public readonly ObjDrawUpdateWithTransition Transition;
      public bool IsCurrentlyLaunched;

      /// <summary>
      /// ActualDraw runs in the pass above the character for full-screen or in-hand drawing, and
      /// below it for markers on the level.
      /// </summary>
      readonly bool drawAboveCharacter;
      /// <summary>
      /// A hold-to-use tool acts every frame while B is held instead of launching on the press.
      /// </summary>
      readonly bool holdToUse;

      /// <summary>
      /// An Empty iconRect takes the sheet region named after the ID ("toolIconTNT"...).
      /// </summary>
      public Tool(ID id, Rectangle iconRect, Rectangle imageRect, bool drawAboveCharacter, string description, int price, float reloadTime, float ratioNeededByShot, bool holdToUse)
      {
         Id = id;
         Name = Names[(int)id];
         Description = description;
         Price = price;
         this.iconRect = (iconRect == Rectangle.Empty && id != ID.None) ? Textures.Sheet.SourceRectangle("toolIcon" + id) : iconRect;
         this.imageRect = imageRect;
         this.drawAboveCharacter = drawAboveCharacter;
         this.holdToUse = holdToUse;
         rateOfFire = new RateOfFire(reloadTime, ratioNeededByShot);
         Transition = new ObjDrawUpdateWithTransition(0.3f);
         IsCurrentlyLaunched = false;
      }
      #endregion

      #region USE
      public virtual Vector2 PullForce
      {
         get { return Vector2.Zero; }
      }

      public virtual bool InhibitDirection
      {
         get { return false; }
      }

      public virtual bool InhibitActivateBis
      {
         get { return false; }
      }

      /// <summary>
      /// True while B is held on a hold-to-use tool by a living player.
      /// </summary>
      protected bool IsHeld
      {
         get { return holdToUse && Statics.mainChar.Alive && Statics.mainChar.WantedActivateBis; }
      }

      public virtual void Reset()
      {
         IsCurrentlyLaunched = false;
         Transition.Shown = false;
      }

      public virtual void OnLaunch()
      {
         IsCurrentlyLaunched = true;
         Transition.Shown = true;
      }

      public virtual void Activate(Maximinus.Utils.Input.PressOrRelease pressOrRelease)
      {
         // A launched tool has to finish before a new press counts, so a press that closes the
         // exit locator panel does not open it again.
         if (pressOrRelease == Maximinus.Utils.Input.PressOrRelease.Press && !holdToUse && Id != ID.None && !IsCurrentlyLaunched)
            OnLaunch();
      }
      #endregion

      #region DRAW
      /// <summary>
      /// The current tool also hands on the persistent items (TNT, parachute, rocket, elevator)
      /// of its pass: Character draws the current tool once per pass and only for the player,
      /// while the pickaxe is drawn for the intro miners too.
      /// </summary>
      public void DrawBelowCharacter(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         if (this == Current)
            PersistentEntities.DrawAll(noOffsetPos, veloSens, mainState, cheatOffset, false);
         if (!drawAboveCharacter)
            ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
      }

      /// <summary>
      /// The items first, so a full-screen tool (the exit locator panel) covers the elevator
      /// cabin.
      /// </summary>
      public void DrawAboveCharacter(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         if (this == Current)
            PersistentEntities.DrawAll(noOffsetPos, veloSens, mainState, cheatOffset, true);
         if (drawAboveCharacter)
            ActualDraw(noOffsetPos, veloSens, mainState, cheatOffset);
      }

      /// <summary>
      /// Packs (jetpack, parachute) are worn on the back instead of held in the hand.
      /// </summary>
      protected virtual bool ImageOnBack
      {
         get { return false; }
      }

      /// <summary>
      /// Draws the held image at the character; tools with logic override this and run it here.
      /// </summary>
      public virtual void ActualDraw(Vector2 noOffsetPos, bool veloSens, Character.MainState mainState, Vector2 cheatOffset)
      {
         if (imageRect == Rectangle.Empty || !Statics.mainChar.Alive)
            return;
         // The character sprite faces left and is flipped when facing right (veloSens), so the
         // hand is on the facing side and the back on the other.
         Vector2 offset = ImageOnBack ? new Vector2(veloSens ? -14f : 14f, 2f) : new Vector2(veloSens ? 8f : -8f, 4f);
         MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, noOffsetPos + cheatOffset + offset, imageRect, Color.White, 0f,
            new Vector2(imageRect.Width / 2, imageRect.Height / 2), 1f, veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
      }

      /// <summary>
      /// Called by PersistentEntities while this tool's item (TNT, parachute, RPG rocket) is
      /// alive; only those tools have one.
      /// </summary>
      public virtual void DrawPersistentItem()
      {
         throw new InvalidOperationException(Id + " has no persistent item");
      }
      #endregion

      /// <summary>
      /// A gauge 0..1 that refills linearly over the reload time; one shot needs and spends
      /// RatioNeededByShot of it. It is computed from the game time when read, so it needs no
      /// update.
      /// </summary>
      public class RateOfFire
      {
         /// <summary>
         /// How long GUI's red flash lasts after a refused shot.
         /// </summary>
         const double FailFlashTime = 0.6;
         /// <summary>
         /// Leaves float rounding out of the test, so three shots of 1/3 fit in a full gauge.
         /// </summary>
         const float Epsilon = 0.0001f;
         static double lastFailTime = -1000;

         public readonly float ReloadTime;
         public readonly float RatioNeededByShot;
         float ratioAtLastShot;
         double lastShotTime;

         public RateOfFire(float reloadTime, float ratioNeededByShot)
         {
            ReloadTime = reloadTime;
            RatioNeededByShot = ratioNeededByShot;
            Reset();
         }

         /// <summary>
         /// 0 on the frame a shot was refused with feedback, 1 once the flash is over.
         /// </summary>
         public static float LastFailTimeRatio
         {
            get { return Timer.Ratio(MaximinusGame.gameTime, lastFailTime, FailFlashTime); }
         }

         /// <summary>
         /// A tool without a reload time can always shoot and shows no gauge.
         /// </summary>
         public bool IsRestricted
         {
            get { return ReloadTime > 0f; }
         }

         public float RatioCurrent
         {
            get
            {
               if (!IsRestricted)
                  return 1f;
               double refilled = (MaximinusGame.gameTime.TotalGameTime.TotalSeconds - lastShotTime) / ReloadTime;
               return Math.Min(1f, ratioAtLastShot + (float)refilled);
            }
         }

         public bool CanShoot(bool feedback)
         {
            bool can = RatioCurrent + Epsilon >= RatioNeededByShot;
            if (!can && feedback)
               lastFailTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
            return can;
         }

         public void Shoot()
         {
            if (!IsRestricted)
               return;
            ratioAtLastShot = Math.Max(0f, RatioCurrent - RatioNeededByShot);
            lastShotTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
         }

         public void Reset()
         {
            // A full gauge at any time after 0 stays full: the refill only adds to it.
            ratioAtLastShot = 1f;
            lastShotTime = 0d;
         }
      }
   }
}
