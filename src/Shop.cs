using System;
using System.Text;
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Boulder
{
   /// <summary>
   /// The shop behind the start room's door: the eight tools with icon, name, price and
   /// description, the player's money and an animated selection. A buys the selected tool, B
   /// closes. Main draws it explicitly after the map; gameplay is held while it is shown.
   /// </summary>
   public class Shop : ObjDrawUpdateWithTransition
   {
      public enum Mode
      {
         Shop,
         WaitBestTimesServer
      }

      public static Shop Instance;
      public static readonly Point IconSize = new Point(128, 128);
      /// <summary>
      /// Tint of the selection in the shop and in GUI's tool ring.
      /// </summary>
      public static Color selectionColor = new Color(255, 195, 0);

      #region LAYOUT
      const int Columns = 4;
      const int FirstToolSlot = 1;
      static readonly Vector2 GridCenter = new Vector2(640, 400);
      static readonly Vector2 GridSpacing = new Vector2(270, 190);
      static readonly Vector2 TitlePos = new Vector2(90, 82);
      const float MoneyRightX = 1190;
      const float HintsY = 668;
      static readonly Vector2 DescriptionPos = new Vector2(90, 620);
      const float NameOffsetY = 68;
      const float PriceOffsetY = 92;
      static readonly string Title = "SHOP";
      static readonly string Bought = "BOUGHT";
      static readonly string PleaseWait = "PLEASE WAIT";
      static readonly string BuyHint = "BUY";
      static readonly string CloseHint = "EXIT";
      #endregion

      public Mode CurrentMode { get; private set; }
      /// <summary>
      /// Icon of the tool box, the RB hint of GUI.
      /// </summary>
      public Rectangle bagSourceRect;
      /// <summary>
      /// Animated selection frame, one layer per frame; Menus and GUI's ring use it as their
      /// pointer too.
      /// </summary>
      public TextureLayered selectionTex;

      readonly bool[] isBought;
      readonly string[] priceStrings;
      readonly StringBuilder moneyString = new StringBuilder(20);
      readonly UIBoxBoulder background;
      readonly Rectangle buttonA, buttonB;
      int selection;
      Vector2 selectionPos;

      public Shop()
         : base(0.3f, false, true, false)
      {
         Instance = this;
         CurrentMode = Mode.Shop;
         selectionTex = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ShopSelection");
         bagSourceRect = Textures.Sheet.SourceRectangle("iconBag");
         buttonA = Textures.Sheet.SourceRectangle("buttonA");
         buttonB = Textures.Sheet.SourceRectangle("buttonB");
         background = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(1140, 640), new Point(640, 380), UIBoxBoulder.CenterMode.Center);

         isBought = new bool[Tool.Tools.Length];
         priceStrings = new string[Tool.Tools.Length];
         for (int i = 0; i < Tool.Tools.Length; i++)
            priceStrings[i] = Tool.Tools[i].Price + " $";
         selection = FirstToolSlot;
         selectionPos = SlotPos(selection);
      }

      #region STATE
      public void Enable(Mode mode)
      {
         CurrentMode = mode;
         Shown = true;
      }

      public bool IsBought(Tool.ID id)
      {
         return isBought[(int)id];
      }

      public void ResetIsBought()
      {
         for (int i = 0; i < isBought.Length; i++)
            isBought[i] = false;
      }

      protected override void OnShown()
      {
         base.OnShown();
         // The frame appears on the last selected tool instead of gliding in from elsewhere.
         selectionPos = SlotPos(selection);
      }
      #endregion

      #region INPUT
      /// <summary>
      /// Button releases while the shop is shown.
      /// </summary>
      public void HandleInput(Buttons button)
      {
         switch (button)
         {
            case Buttons.A:
               if (CurrentMode == Mode.Shop)
                  Buy();
               break;
            case Buttons.B:
               AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
               Shown = false;
               break;
         }
      }

      void Buy()
      {
         Tool tool = Tool.Tools[selection];
         if (!isBought[selection] && Statics.mainChar.Money >= tool.Price)
         {
            Statics.mainChar.Money -= tool.Price;
            isBought[selection] = true;
            AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Cash, Statics.mainChar);
         }
         else
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.Error, Statics.mainChar);
      }

      /// <summary>
      /// The selection moves one slot each time the stick changes direction, so a held stick
      /// moves it once.
      /// </summary>
      public void HandleInput(Vector2 previousDirection, Vector2 currentDirection)
      {
         if (CurrentMode != Mode.Shop)
            return;

         Point previous = StickStep(previousDirection);
         Point current = StickStep(currentDirection);
         if (current == previous || current == Point.Zero)
            return;

         int index = selection - FirstToolSlot;
         int column = index % Columns + current.X;
         int row = index / Columns + current.Y;
         int rows = (Tool.Tools.Length - FirstToolSlot + Columns - 1) / Columns;
         if (column < 0 || column >= Columns || row < 0 || row >= rows)
            return;
         int newSelection = FirstToolSlot + row * Columns + column;
         if (newSelection >= Tool.Tools.Length)
            return;

         selection = newSelection;
         AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
      }

      /// <summary>
      /// The stick as one grid step: the dominant axis past half tilt, in screen directions
      /// (stick up is +Y, a row up is -1).
      /// </summary>
      static Point StickStep(Vector2 direction)
      {
         if (direction.Length() < 0.5f)
            return Point.Zero;
         if (Math.Abs(direction.X) >= Math.Abs(direction.Y))
            return new Point(Math.Sign(direction.X), 0);
         return new Point(0, -Math.Sign(direction.Y));
      }
      #endregion

      #region DRAW
      static Vector2 SlotPos(int slot)
      {
         int index = slot - FirstToolSlot;
         int rows = (Tool.Tools.Length - FirstToolSlot + Columns - 1) / Columns;
         return GridCenter + new Vector2((index % Columns - (Columns - 1) / 2f) * GridSpacing.X,
                                         (index / Columns - (rows - 1) / 2f) * GridSpacing.Y);
      }

      public override void Draw(GameTime gameTime)
      {
         background.Shown = Shown;
         if (Transition == 0f)
            return;

         Drawing2D draw2D = MaximinusGame.Draw2D;
         SpriteBatch spriteBatch = draw2D.SpriteBatch;
         Color white = Color.White * Transition;
         Color shadow = Color.Black * Transition;

         draw2D.FullScreenOverlay(Color.Black * 0.6f * Transition);
         background.Draw(gameTime);

         draw2D.DrawStringWithSelectEffect(Title, TitlePos, shadow, white, 1.5f, 2f);

         int money = Statics.mainChar.Money;
         Utils.IntToString_NoAlloc(money, moneyString);
         moneyString.Append(" $");
         Vector2 moneySize = draw2D.Font.MeasureString(moneyString) * 1.5f;
         draw2D.DrawStringWithSelectEffect(moneyString, new Vector2(MoneyRightX - moneySize.X, TitlePos.Y), shadow, selectionColor * Transition, 1.5f, 2f);

         if (CurrentMode == Mode.WaitBestTimesServer)
         {
            Vector2 waitSize = draw2D.Font.MeasureString(PleaseWait) * 1.5f;
            draw2D.DrawStringWithSelectEffect(PleaseWait, GridCenter - waitSize / 2f, shadow, white, 1.5f, 2f);
            DrawHint(buttonB, CloseHint, new Vector2(MoneyRightX - 60, HintsY), white, shadow);
            return;
         }

         for (int slot = FirstToolSlot; slot < Tool.Tools.Length; slot++)
         {
            Tool tool = Tool.Tools[slot];
            Vector2 pos = SlotPos(slot);
            bool affordable = money >= tool.Price;
            // Bought tools stand out; tools out of reach are dimmed.
            Color iconColor = (isBought[slot] || affordable ? Color.White : Color.Gray) * Transition;
            spriteBatch.Draw(Textures.Sheet.Texture, pos, tool.iconRect, iconColor, 0f,
               new Vector2(tool.iconRect.Width / 2, tool.iconRect.Height / 2), 1f, SpriteEffects.None, 0f);

            Vector2 nameSize = draw2D.Font.MeasureString(tool.Name);
            draw2D.DrawStringWithSelectEffect(tool.Name, Drawing2D.RoundFloatPos(pos + new Vector2(-nameSize.X / 2f, NameOffsetY)), shadow, white, 1f, 1f);

            string price = isBought[slot] ? Bought : priceStrings[slot];
            Color priceColor = isBought[slot] ? Color.LightGreen : (affordable ? Color.White : Color.Red);
            Vector2 priceSize = draw2D.Font.MeasureString(price);
            draw2D.DrawStringWithSelectEffect(price, Drawing2D.RoundFloatPos(pos + new Vector2(-priceSize.X / 2f, PriceOffsetY)), shadow, priceColor * Transition, 1f, 1f);
         }

         // The frame glides toward the selected icon and cycles through its layers.
         selectionPos = Utils.LerpVector2(selectionPos, SlotPos(selection), 0.3f);
         Texture2D frame = selectionTex.Layers[MaximinusGame.CurrentFrame % selectionTex.Layers.Length].Tex;
         spriteBatch.Draw(frame, selectionPos, null, selectionColor * Transition, 0f,
            new Vector2(frame.Width / 2, frame.Height / 2), 1f, SpriteEffects.None, 0f);

         draw2D.DrawStringWithSelectEffect(Tool.Tools[selection].Description, DescriptionPos, shadow, white, 1f, 1f);

         DrawHint(buttonA, BuyHint, new Vector2(MoneyRightX - 200, HintsY), white, shadow);
         DrawHint(buttonB, CloseHint, new Vector2(MoneyRightX - 60, HintsY), white, shadow);
      }

      /// <summary>
      /// A button icon with its label to the right, centred on pos.
      /// </summary>
      void DrawHint(Rectangle button, string label, Vector2 pos, Color color, Color shadow)
      {
         Drawing2D draw2D = MaximinusGame.Draw2D;
         draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, pos, button, color, 0f,
            new Vector2(button.Width / 2, button.Height / 2), 1f, SpriteEffects.None, 0f);
         Vector2 labelSize = draw2D.Font.MeasureString(label);
         draw2D.DrawStringWithSelectEffect(label, Drawing2D.RoundFloatPos(pos + new Vector2(button.Width / 2 + 6, -labelSize.Y / 2f)), shadow, color, 1f, 1f);
      }
      #endregion
   }
}
