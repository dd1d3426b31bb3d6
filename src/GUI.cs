/*
 * Draws the in-game HUD each frame and runs a radial tool-selection menu. GUI builds its boxes in
 * the constructor and registers itself in the static Instance, which the nested ToolList reads
 * back. Draw is called once per frame with the oxygen ratio, money and swim flag. For most boxes
 * it draws while Transition is above zero and then sets Shown for later frames, so a change of
 * state fades in or out instead of popping. ToolList fills its slots from Shop purchases on
 * OnShown, moves the cursor through HandleInput, equips the chosen tool on OnHide, and blocks
 * gameplay input through UpdateGameplay while it is visible or highlighting.
 */
using System;
using Maximinus;
using System.Text;
using Microsoft.Xna.Framework;
using MaximinusDataTypes;
using Microsoft.Xna.Framework.Graphics;
using Game = Maximinus.MaximinusGame;
using System.Runtime.CompilerServices;


namespace Boulder
{
	public class GUI
	{
		/// <summary>
		/// Shared x coordinate of the right-hand HUD column. The money box is anchored relative to
		/// it in the constructor.
		/// </summary>
		private const int BoxCenterX = 1150;
		/// <summary>
		/// Frame number compared with Game.CurrentFrame in Draw to time the zombies-remaining
		/// message. It stays -1 until something assigns it.
		/// </summary>
		public static int ZombiesRemainingStartTime = -1;
		public static GUI Instance = null;
		private static Drawing2D Draw2D { get { return Game.Draw2D; } }
		public UIBoxBoulder uiBoxMoney;
		public UIBoxBoulder uiBoxDeathCount = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 177), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxKillCount = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 254), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxControlsMap = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 369), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxControlsBag = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 446), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxControlsX = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 523), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxControlsB = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 50), new Point(BoxCenterX, 600), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxRateOfFire = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 16), new Point(BoxCenterX, 660), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxBagIsEmpty = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(260, 50), new Point(640, 630), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxO2 = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(120, 16),		new Point(Draw2D.ScreenSizePoint.X / 2, Draw2D.ScreenSizePoint.Y / 2 + 150), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxWarningRotation = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(310, 140), new Point(640, 530), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxSkipIntro = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(150, 50), new Point(BoxCenterX, 600), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxRespawn = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(175, 50), new Point(640, 460), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxZombiesRemaining = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(260, 120), new Point(640, 560), UIBoxBoulder.CenterMode.Center);
		public UIBoxBoulder uiBoxReconnectPad = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(300, 50), new Point(640, 460), UIBoxBoulder.CenterMode.Center);
		/// <summary>
		/// Reused every frame so the money text can be rebuilt without allocating a new string.
		/// </summary>
		private StringBuilder moneyString = new StringBuilder (30);
		private Animation2DPlayer rateOfFireAnimPlayer, O2AnimPlayer;
		/// <summary>
		/// Sprite-sheet rectangle reused as the end marker on both the oxygen and rate-of-fire
		/// bars, and as the per-shot tick marks.
		/// </summary>
		private Rectangle rateOfFireDelimitor;
		private Rectangle warning, skull, kills;

		public GUI ()
		{
			Instance = this;

			// We need this static call because the Shop.Instance.table* code gives an error
			// static void GUI.ToolList() called before static void Shop.Instance
			new ToolList();

			// Each control box gets a main image through SetTexture and a controller-button glyph
			// appended to TextureListHorizontal. The B box starts with an empty main rectangle.
			uiBoxControlsB.SetTexture(Textures.Sheet.Texture, Rectangle.Empty);
			uiBoxControlsB.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonB"));
			uiBoxControlsX.SetTexture(Textures.Sheet.Texture, Tool.PickAxle.iconRect);
			uiBoxControlsX.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonX"));
			uiBoxControlsBag.SetTexture(Textures.Sheet.Texture, Shop.Instance.bagSourceRect);
			uiBoxControlsBag.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonRB"));
			uiBoxControlsMap.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("iconMap"));
			uiBoxControlsMap.TextureListHorizontal.Add(Textures.Sheet.SourceRectangle("buttonLB"));

			// One animation instance feeds both players, so the oxygen bar uses the same textures
			// as the rate-of-fire bar and differs only by tint.
			var rateOfFireAnim = new Animation2D(Game.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "RateOfFire").Layers, 0.04998f, true);
			O2AnimPlayer.PlayAnimation(rateOfFireAnim);
			rateOfFireAnimPlayer.PlayAnimation(rateOfFireAnim);
			rateOfFireDelimitor = Textures.Sheet.SourceRectangle("RateOfFireDelimitor");

			// Created here instead of in a field initializer because its position reads
			// uiBoxControlsB.InsideSize, and C# field initializers cannot read other instance
			// fields. It starts 20 wide and grows in Draw to fit the money text.
			uiBoxMoney = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point( 20, 50  ), new Point(BoxCenterX + uiBoxControlsB.InsideSize.X / 2, 100), UIBoxBoulder.CenterMode.Right);
			uiBoxBagIsEmpty.SetText( new LineOfText("Your box is empty", true, Color.Black, Color.White) );
			uiBoxWarningRotation.SetText( new LineOfText("\n\nCan not use this tool\nInside the SHOP area", true, Color.Black, Color.White) );

			warning = Textures.Sheet.SourceRectangle("Warning");

			skull = Textures.Sheet.SourceRectangle("Skull");
			kills = Textures.Sheet.SourceRectangle("Kills");

			uiBoxSkipIntro.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("buttonB"));
			uiBoxSkipIntro.TextureListHorizontal.Add(Rectangle.Empty);

			// Only used when suddenly disconnecting a pad
			uiBoxReconnectPad.SetText(new LineOfText("RECONNECT PAD         ", true, Color.Black, Color.White)); 

			// The respawn box shows an A-button glyph only when Main.V2Zombies is set.
			if(Main.V2Zombies) {
				uiBoxRespawn.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("buttonA"));
				uiBoxRespawn.TextureListHorizontal.Add(Rectangle.Empty);
			}

			// We need this static call because the Shop.Instance.table* code gives an error
			// static void GUI.ToolList() called before static void Shop.Instance
			new ToolList();
		}

		public void ChangeCurrentTool_OldMenuBag(Rectangle newToolRect)
		{
			uiBoxControlsB.TextureListHorizontal[0] = newToolRect;
		}

		private static readonly string SkipIntro = "SKIP";

		private static readonly string TryAgain = "    TRY\nAGAIN";

		private static readonly string ZombiesRemaining = "YOU CAN NOT EXIT\n BEFORE KILLING\n       ALL ZOMBIES";

		public void Draw(float oxygenRemaining, int Money, bool swimTransitionIsShown)
		{
			// first thing we draw
			if(uiBoxZombiesRemaining.Transition > 0) {
				uiBoxZombiesRemaining.Draw(Game.gameTime);
				Draw2D.DrawStringWithSelectEffect(ZombiesRemaining, uiBoxZombiesRemaining.ActualCenterPos - Utils.PointToVec2(uiBoxZombiesRemaining.InsideSize) / 2 + new Vector2(16, 19), Color.Black * uiBoxZombiesRemaining.Transition, Color.White * uiBoxZombiesRemaining.Transition, 1f, 1f);
			}
			// The &= can only turn the box off; showing it must happen elsewhere. Example: with
			// the start frame at 1000, the box hides at frame 1180, since 180 is not below 180. It
			// also hides as soon as the map or tool list opens.
			uiBoxZombiesRemaining.Shown &= Game.CurrentFrame - ZombiesRemainingStartTime < 180 && !Map.Instance.Shown && !ToolList.Instance.Shown;


			// reconnect pad
			if(uiBoxReconnectPad.Transition > 0) {
				uiBoxReconnectPad.Draw(Game.gameTime);
				// Shows the disconnected pad's number 1-based, 100 pixels right of the box center,
				// beside the space-padded text.
				CustomDigits.Draw((int) Statics.input.PlayerIndex + 1, uiBoxReconnectPad.ActualCenterPos + Vector2.UnitX * 100, Color.White * uiBoxReconnectPad.Transition, 4f);
			}
			uiBoxReconnectPad.Shown = Level.Instance != null && Level.Instance.Loaded && Statics.input.SinglePadDisconnected;


			// try again button
			if(uiBoxRespawn.Transition > 0) {
				uiBoxRespawn.Draw(Game.gameTime);
				Draw2D.DrawStringWithSelectEffect(TryAgain, uiBoxRespawn.ActualCenterPos + new Vector2 (-5, -28), Color.Black * uiBoxRespawn.Transition, Color.White * uiBoxRespawn.Transition, 1f, 1f);
			}
			uiBoxRespawn.Shown = !Statics.mainChar.Alive && Statics.mainChar.WaitAfterDeathFinished;


			// skip intro box gets special rendering
			if(Level.IsIntro) {
				// During the intro, only the skip box is updated and drawn. The early return
				// leaves every other box's Shown unchanged and skips ToolList.Draw.
				uiBoxSkipIntro.Shown = Statics.UpdateGameplay;
				uiBoxSkipIntro.Draw(Game.gameTime);
				Draw2D.DrawStringWithSelectEffect(SkipIntro, uiBoxSkipIntro.ActualCenterPos + new Vector2 (-5, -14), Color.Black * uiBoxSkipIntro.Transition, Color.White * uiBoxSkipIntro.Transition, 1f, 1f);
				return;  // no need for rendering anything else
			}


			// all these GUI boxes are displayed only when not in intro
			uiBoxMoney.Shown = Statics.ShowMoney;
			// Rebuilds the money text in place, then grows the box by 2 pixels per frame until its
			// inside width is at least text width plus 20. It never shrinks. Example: for text 80
			// wide, the box grows from 20 to 100 over 40 frames.
			Utils.IntToString_NoAlloc(Money, moneyString);
			moneyString.Insert(moneyString.Length, " $");
			Vector2 size = Game.Draw2D.Font.MeasureString(moneyString);
			if(uiBoxMoney.InsideSize.X < size.X + 20) 
				uiBoxMoney.InsideSize = new Point(uiBoxMoney.InsideSize.X + 2, uiBoxMoney.InsideSize.Y);
			// All these draws use the Shown values set on earlier frames; the Shown flags below
			// only affect later transitions.
			uiBoxMoney.Draw(Game.gameTime);
			uiBoxControlsX.Draw(Game.gameTime);
			uiBoxControlsB.Draw(Game.gameTime);
			uiBoxControlsMap.Draw(Game.gameTime);
			uiBoxControlsBag.Draw(Game.gameTime);
			uiBoxBagIsEmpty.Draw(Game.gameTime);
			uiBoxRateOfFire.Draw(Game.gameTime);
			uiBoxWarningRotation.Draw(Game.gameTime);
			uiBoxDeathCount.Draw(Game.gameTime);
			uiBoxKillCount.Draw(Game.gameTime);
			uiBoxO2.Draw(Game.gameTime);


			Draw2D.DrawStringWithSelectEffect(moneyString, uiBoxMoney.ActualCenterPos - size / 2, Color.Black * uiBoxMoney.Transition, Color.White * uiBoxMoney.Transition, 1f, 1f);

			// Controls stay visible while gameplay updates and also while WorldRotator.LaunchRatio
			// is below 1.
			uiBoxControlsX.Shown = Statics.UpdateGameplay || WorldRotator.LaunchRatio < 1;
			uiBoxControlsMap.Shown = uiBoxControlsX.Shown;
			uiBoxControlsBag.Shown = uiBoxControlsX.Shown;
			// The B box needs an equipped tool. The rate-of-fire bar needs the B box and a tool
			// whose rate of fire is restricted.
			uiBoxControlsB.Shown = uiBoxControlsX.Shown && Tool.Current.Id != Tool.ID.None;
			uiBoxRateOfFire.Shown = Statics.mainChar.Alive && uiBoxControlsB.Shown && Tool.Current.rateOfFire.IsRestricted;
			// The oxygen bar hides while the rotation warning is shown.
			uiBoxO2.Shown = Statics.mainChar.Alive && uiBoxControlsX.Shown && swimTransitionIsShown != false && !uiBoxWarningRotation.Shown;


			/// start oxygen -------------------------------------


			if(uiBoxO2.Transition > 0) {

				// Below half oxygen, the blue pulses toward red.
				Color o2 = new Color(0, 148, 255); // defualt O2 color
				if(oxygenRemaining < 0.5f)
					o2 = Utils.LerpColor(o2, Color.Red, Game.PulsingRatio(Game.gameTime, 0.5f));

				// The bar is cropped to the filled fraction of the texture width. Example: a
				// 120-pixel texture at oxygen 0.25 gives remaining = 30, so only the left 30
				// pixels are drawn.
				int remaining = (int) (O2AnimPlayer.Animation.Layers[0].Tex.Width * oxygenRemaining);
				O2AnimPlayer.Draw(Game.gameTime, Draw2D.SpriteBatch, uiBoxO2.ActualCenterPos, new Rectangle(0, 0, remaining, O2AnimPlayer.Animation.Layers[0].Tex.Height), 1f, 0, SpriteEffects.None, 0f, o2 * uiBoxO2.Transition);

				// The end marker is centered at x = box center − width/2 + remaining, the right
				// edge of the fill. It is not drawn when the bar is full.
				if(oxygenRemaining < 1) 
					Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, uiBoxO2.ActualCenterPos + Vector2.UnitX * (-O2AnimPlayer.Animation.Layers[0].Tex.Width / 2 + remaining) - new Vector2 (rateOfFireDelimitor.Width / 2, rateOfFireDelimitor.Height / 2), rateOfFireDelimitor, Color.White * uiBoxO2.Transition);
			}

			/// end oxygen ------------------------------------------





			/// start rateOfFire -----------------------------------------------
			if(uiBoxRateOfFire.Transition > 0) {

				// A ratio below 1 means a failed shot recently. The box interior flashes red,
				// fading toward transparent along a pulsing curve.
				float timeRatio = Tool.RateOfFire.LastFailTimeRatio;
				if(timeRatio < 1) {
	
					float failRatio = Utils.PulsingRatio(timeRatio, 2);
					Draw2D.SpriteBatch.Draw(Draw2D.BlankTex, new Rectangle((int) (uiBoxRateOfFire.ActualCenterPos.X - uiBoxRateOfFire.InsideSize.X / 2), (int) (uiBoxRateOfFire.ActualCenterPos.Y - uiBoxRateOfFire.InsideSize.Y / 2), uiBoxRateOfFire.InsideSize.X, uiBoxRateOfFire.InsideSize.Y), Utils.LerpColor(Color.Red, Color.Transparent, failRatio));
				}

				// Same crop scheme as the oxygen bar, driven by the tool's current charge ratio.
				// The fill is amber when CanShoot(false) is true and red otherwise.
				int remaining = (int) (rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width * Tool.Current.rateOfFire.RatioCurrent);
				rateOfFireAnimPlayer.Draw(Game.gameTime, Draw2D.SpriteBatch, uiBoxRateOfFire.ActualCenterPos, new Rectangle(0, 0, remaining, rateOfFireAnimPlayer.Animation.Layers[0].Tex.Height), 1, 0, SpriteEffects.None, 0f, Tool.Current.rateOfFire.CanShoot(false) ? Color.FromNonPremultiplied(255, 195, 0, 255) : Color.Red * uiBoxRateOfFire.Transition);
				if(Tool.Current.rateOfFire.RatioCurrent < 1) 
					Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, uiBoxRateOfFire.ActualCenterPos + Vector2.UnitX * (-rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width / 2 + remaining) - new Vector2 (rateOfFireDelimitor.Width / 2, rateOfFireDelimitor.Height / 2), rateOfFireDelimitor, Color.White * uiBoxRateOfFire.Transition); 

				// the mark
				if(Tool.Current.rateOfFire.RatioNeededByShot > 0.1f && Tool.Current.rateOfFire.RatioNeededByShot <= 0.5f) {
					// Marks step left from the fill edge one shot-width at a time, so their count
					// equals the whole shots the current charge pays for. Example: width 120, cost
					// 0.25 gives shotWidth 30. With remaining 100, marks fall at offsets 70, 40
					// and 10, and the loop stops at −20.
					int shotWidth = (int) (rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width * Tool.Current.rateOfFire.RatioNeededByShot);
					Rectangle shotMark = new Rectangle((int) (uiBoxRateOfFire.ActualCenterPos.X - rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width / 2 + remaining) - shotWidth, (int) (uiBoxRateOfFire.ActualCenterPos.Y - rateOfFireAnimPlayer.Animation.Layers[0].Tex.Height / 2), 5, rateOfFireAnimPlayer.Animation.Layers[0].Tex.Height);

					// The loop steps left by shotWidth until it passes the bar's left edge.
					// If shotWidth came out as 0 it would never end; the 0.1 lower bound
					// above keeps that from happening for bars wider than 10 pixels.
					while(shotMark.X > (uiBoxRateOfFire.ActualCenterPos.X - rateOfFireAnimPlayer.Animation.Layers[0].Tex.Width / 2)) {
						Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, shotMark, rateOfFireDelimitor, Color.White * uiBoxRateOfFire.Transition);
						shotMark.X -= shotWidth;
					}
				}
			}

			///  end rateOfFire -----------------------------------------------




			// deathCount
			uiBoxDeathCount.Shown = uiBoxControlsX.Shown;
			if(uiBoxDeathCount.Transition > 0) {

				// The box width follows the text with a 10-pixel band. It grows 2 px per frame
				// below text + 60 and shrinks 2 px at text + 70 or more. Example: for text 50
				// wide, a width of 112 stays put, 108 grows and 120 shrinks. The band keeps the
				// width from flickering.
				if(uiBoxDeathCount.InsideSize.X < Level.Instance.DeathCountSize.X + 40 + 20) 
					uiBoxDeathCount.InsideSize = new Point(uiBoxDeathCount.InsideSize.X + 2, uiBoxDeathCount.InsideSize.Y);
				else if(uiBoxDeathCount.InsideSize.X >= Level.Instance.DeathCountSize.X + 40 + 20 + 10)
					uiBoxDeathCount.InsideSize = new Point(uiBoxDeathCount.InsideSize.X - 2, uiBoxDeathCount.InsideSize.Y);
				
				// The skull is centered 25 pixels inside the box's left edge. The count text is
				// centered on the box.
				Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, uiBoxDeathCount.ActualCenterPos + new Vector2 (-uiBoxDeathCount.InsideSize.X / 2 + 25, 0), skull, Color.White * uiBoxDeathCount.Transition, 0, new Vector2 (skull.Width / 2, skull.Height / 2), 1f, SpriteEffects.None, 0f);
				Draw2D.DrawStringWithSelectEffect(Level.Instance.DeathCountString, uiBoxDeathCount.ActualCenterPos - Level.Instance.DeathCountSize / 2, Color.Black * uiBoxDeathCount.Transition, Color.White * uiBoxDeathCount.Transition, 1f, 1f);
			}

			// killCount
			uiBoxKillCount.Shown = uiBoxControlsX.Shown;
			if(uiBoxKillCount.Transition > 0) {

				// Same resize band and layout as the death count, using the kill count text and
				// the kills icon.
				if(uiBoxKillCount.InsideSize.X < Level.Instance.KillCountSize.X + 40 + 20) 
					uiBoxKillCount.InsideSize = new Point(uiBoxKillCount.InsideSize.X + 2, uiBoxKillCount.InsideSize.Y);
				else if(uiBoxKillCount.InsideSize.X >= Level.Instance.KillCountSize.X + 40 + 20 + 10)
					uiBoxKillCount.InsideSize = new Point(uiBoxKillCount.InsideSize.X - 2, uiBoxKillCount.InsideSize.Y);
				
				Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, uiBoxKillCount.ActualCenterPos + new Vector2 (-uiBoxKillCount.InsideSize.X / 2 + 25, 0), kills, Color.White * uiBoxKillCount.Transition, 0, new Vector2 (kills.Width / 2, kills.Height / 2), 1f, SpriteEffects.None, 0f);
				Draw2D.DrawStringWithSelectEffect(Level.Instance.KillCountString, uiBoxKillCount.ActualCenterPos - Level.Instance.KillCountSize / 2, Color.Black * uiBoxKillCount.Transition, Color.White * uiBoxKillCount.Transition, 1f, 1f);
			}

			// update after all other boxes are drawn
			uiBoxBagIsEmpty.Shown = ToolList.Instance.Shown && !ToolList.Instance.AnyToolAvailable;
			// The warning needs a living character, a warning ratio below 1, the tool list not
			// blocking gameplay, and the world-rotator tool equipped.
			uiBoxWarningRotation.Shown = Statics.mainChar.Alive && WorldRotator.WarningRatio < 1 && ToolList.Instance.UpdateGameplay && Tool.Current.Id == Tool.ID.WorldRotator;
			if(uiBoxWarningRotation.Transition > 0) {
				float centerX = uiBoxWarningRotation.ActualCenterPos.X;
				// Three icons sit in a row a quarter of the box height above center: the tool icon
				// at −width/4, the warning at center, and the start-position texture at 2× scale
				// at +width/4.
				float iconsY = uiBoxWarningRotation.ActualCenterPos.Y - (uiBoxWarningRotation.InsideSize.Y / 4);
				Color color = Color.White * uiBoxWarningRotation.Transition;
				Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, new Vector2 (centerX - uiBoxWarningRotation.InsideSize.X / 4, iconsY), Tool.Tools[(int) Tool.ID.WorldRotator].iconRect, color, 0, Vector2.One * Shop.IconSize.X / 2f, 1f, SpriteEffects.None, 0);
				// Alpha is 1 minus the squared pulsing ratio, so the warning blinks as
				// WarningRatio advances.
				Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, new Vector2 (centerX, iconsY), warning, Color.White * (float) (1 - Math.Pow(Utils.PulsingRatio(WorldRotator.WarningRatio, 8.5f), 2)), 0, Vector2.One * warning.Width / 2f, 1f, SpriteEffects.None, 0f);
				Draw2D.SpriteBatch.Draw(StartShopPos.StartPos.Tex, new Vector2 (centerX + uiBoxWarningRotation.InsideSize.X / 4, iconsY), null, color, 0, Vector2.One * StartShopPos.StartPos.Tex.Width / 2f, 2f, SpriteEffects.None, 0);
			}

			// The tool list is drawn last, so it covers the HUD.
			ToolList.Instance.Draw();
		}

		/// <summary>
		/// Item selection full page img that we browse in menu.
		/// </summary>
		public class ToolList : ObjDrawUpdateWithTransition
		{
			/// <summary>
			/// Slot icons sit 0.7 × 200 = 140 pixels from the center. The cursor reaches at most
			/// 0.72 × 200 = 144 pixels.
			/// </summary>
			private const float Radius = 200f;
			/// <summary>
			/// Dead zone in pixels: a cursor closer than 66 to the center selects slot 0.
			/// </summary>
			private const float thresholdZero = 66;
			public static ToolList Instance;

			private Vector2 pos;
			/// <summary>
			/// Each of the 9 slots is indexed by Tool.ID cast to int. Each slot uses texture layers
			/// i*2 for its fill and i*2+1 for its outline.
			/// </summary>
			private bool[] available;
			private TextureLayered Tex;
			/// <summary>
			/// Per-slot fade used to tint the slot under the cursor.
			/// </summary>
			private ObjDrawUpdateWithTransition[] IsSelected;
			private int selection;
			private readonly Vector2 origin;
			private double startTime;
			private readonly Vector2[] itemPos;

			public Timer highlightSelected;
			public bool AnyToolAvailable;

			public ToolList() : base(0.3f) {
				Instance = this;
				available = new bool[9];
				Tex = Game.ContentManager.Load<TextureLayered>(Statics.Paths.TexTools + "ToolList");
				IsSelected = new ObjDrawUpdateWithTransition[9];
				itemPos = new Vector2[9];
				for(int i = 0; i < 9; i ++) {

					IsSelected[i] = new ObjDrawUpdateWithTransition(0.2f);
					itemPos[i] = Game.Draw2D.ScreenSize / 2;

					if(i == 0) {
						// Slot 0 is the center slot, nudged 4 pixels up.
						itemPos[i] -= Vector2.UnitY * 4;
					}
					else {
						// Ring slots 1..8 sit every pi/4, starting at angle -pi/2 (straight up) for i = 1.
						// This layout has to match the sector maths in HandleInput, or the stick
						// will pick a tool other than the one drawn under it.
						double angl = MathHelper.PiOver4 * (i - 3);
						itemPos[i] += MyMath.VectorNormFromAngleRad(angl) * Radius * 0.7f;
					}
				}
				// All layers are full-screen images drawn at the screen center around this origin,
				// taken from layer 0's size.
				origin = new Vector2 (Tex.Layers[0].Tex.Width / 2, Tex.Layers[0].Tex.Height / 2);
				highlightSelected = new Timer();
				AnyToolAvailable = false;
			}

			public void Draw() {

				// toolClickTime stays 0 while no highlight runs and counts up to 1 after a tool is
				// chosen. The timer stops once the ratio reaches 1.
				float toolClickTime = 0;
				if(highlightSelected.Started) {
					toolClickTime = (float) highlightSelected.ElapsedRatio(Game.gameTime);
					if(toolClickTime >= 1)
						highlightSelected.Stop();
				}

				float highlightTransition = 1f;
				const float remainingAfterFirst = 0.2f;
				// Example: at toolClickTime 0.9, highlightTransition = 1 − 0.1/0.2 = 0.5. It
				// reaches 0 at 1.0.
				if(toolClickTime > 0.8f) { // fade this tool after 80% of highlight - so we see it until then clearly
					highlightTransition = 1f - (toolClickTime - 0.8f) / remainingAfterFirst;
				}

				if(Transition == 0 && toolClickTime == 1)
					return;

				// The overlay is skipped while the empty-bag message is visible. Its alpha is 0.6
				// × clamp(2T − 1): zero until T = 0.5, then 0.3 at T = 0.75.
				if(GUI.Instance.uiBoxBagIsEmpty.Transition == 0) {
					// full img overlay gray
					Draw2D.FullScreenOverlay(Color.Black * 0.6f * (Transition * 2 - 1f).clampRatio());
				}
		
				for(int i = available.Length - 1; i >= 0; i --) { // we need order not to render first shop that is blending into Hammer while selecting

					// Only bought slots can become highlighted. Unbought ones keep the state reset
					// in OnShown.
					if(available[i])
						IsSelected[i].Shown = i == selection;

					// The tool just chosen keeps full scale and fades on highlightTransition.
					// Every other slot scales by sqrt(Transition) and fades with the menu.
					bool isCurrentTool = toolClickTime > 0 && i == selection;
					float scaleFactor = isCurrentTool ? 1f : (float) Math.Sqrt(Transition); // Scale doesnt go from 0 to 1
					// Brightness runs from 0.45 to 1 as the slot's own selection fade rises, then
					// is scaled by 0.9.
					Color toolColor = Color.White * MathHelper.Lerp(0.45f, 1, IsSelected[i].Transition);
					toolColor *= 0.9f;
					toolColor *= isCurrentTool ? highlightTransition : Transition;
					Color unavailableColor = Color.Black * 0.9f * Transition;
					Draw2D.SpriteBatch.Draw(Tex.Layers[i * 2].Tex, Game.Draw2D.ScreenSize / 2, null, available[i] ? toolColor : unavailableColor, 0, origin, scaleFactor, SpriteEffects.None, 0);
					// The chosen tool's outline pulses between black and red. Other outlines lerp
					// toward red as their selection fade rises.
					Draw2D.SpriteBatch.Draw(Tex.Layers[i * 2 + 1].Tex, Game.Draw2D.ScreenSize / 2, null, isCurrentTool ? Utils.LerpColor(Color.Black, Color.Red, Utils.SmoothStep(Utils.PulsingRatio(highlightSelected, 3.05f))) *  highlightTransition : Utils.LerpColor(available[i] ? Color.White * Transition : unavailableColor, Color.Red * Transition, IsSelected[i].Transition), 0, origin, scaleFactor, SpriteEffects.None, 0);

					// draw tool icon
					// itemPos[i] is different since all those images below are full screen format, they are not 128x128 icon like in shop
					Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, Utils.LerpVector2(Game.Draw2D.ScreenSize / 2, itemPos[i], isCurrentTool ? 1f : Transition), Tool.Tools[i].iconRect, available[i] ? Color.White * (isCurrentTool ? highlightTransition : Transition) : Color.Transparent, 0, Vector2.One * Tool.Tools[i].iconRect.Width / 2, 1f, SpriteEffects.None, 0);
				}

				// selection
				if(Instance.AnyToolAvailable)
					Draw2D.SpriteBatch.Draw(Shop.Instance.selectionTex.Layers[Game.CurrentFrame % Shop.Instance.selectionTex.Layers.Length].Tex, Game.Draw2D.ScreenSize / 2 + pos, null, Shop.selectionColor * Transition, 0f, (float) Shop.Instance.selectionTex.Layers[0].Tex.Width / 2 * Vector2.One, 1f, SpriteEffects.None, 0);
			}

			protected override void OnShown() {

				// Each opening recenters the cursor, selects slot 0 and recomputes which slots the
				// shop has sold. startTime starts the input delay checked in HandleInput.
				base.OnShown();

				pos = Vector2.Zero;
				selection = 0;
				AnyToolAvailable = false;
				for(int i = 0; i < available.Length; i ++) {
					available[i] = Shop.Instance.IsBought((Tool.ID) i);
					IsSelected[i].ForceResetWithoutTransition();
					if(available[i])
						AnyToolAvailable = true;
				}
				startTime = Game.gameTime.TotalGameTime.TotalSeconds;
				highlightSelected.Stop();
			}

			protected override void OnHide() {
				base.OnHide();
				// Closing the menu equips the selected tool only if it was bought. It then starts
				// a 0.6 highlight, during which UpdateGameplay returns false.
				if(available[selection]) {
					Tool.ChangeTool( (Tool.ID) selection );
					highlightSelected.Reset(Game.gameTime, 0.6f);
				}
			}

			public bool UpdateGameplay {

				get{ 

					// we need this, because some of inputs are checked directly instead of (NonPressedPress)
					// that has logic of where we are considered to be in any of ObjDrawUpdate - States
					// Before any input is checked, I add code like
					// if(GUI.ToolList.Instance.UpdateGameplay) in UserInput

					if(Transition > 0)
						return false;

					if(highlightSelected.Started)
						return false;

					return true;
				}
			}

			public void HandleInput(Vector2 direction) {

				// selection
				if(Timer.Ratio(Game.gameTime, startTime, 0.25) < 1 || !Shown)
					return;
				
				// Y is flipped so stick-up moves the cursor up the screen. The cursor eases 20% of
				// the way per call toward direction × 144 pixels.
				pos = Utils.LerpVector2(pos, direction * new Vector2 (1, -1) * Radius * 0.9f * 0.8f, 0.2f);

				if(pos.Length() < thresholdZero) {
					selection = 0;
					return;
				}

				// Offsetting by π/8 centers each π/4 sector on its slot, and adding π/2 makes
				// straight up map to sector 0. Example: up has angle −π/2, giving −3π/8 + π/2 =
				// π/8, then 0.5 sectors, then slot 1. Right has angle 0, giving 5π/8, then 2.5
				// sectors, then slot 3, which matches the itemPos placement.
				double angl = MyMath.AngleRadFromVectorNorm(Vector2.Normalize(pos));
				angl += Math.PI / 8;
				angl += MathHelper.PiOver2;
				angl = Utils.AngleRadInTwoPiRange(angl);
				angl /= MathHelper.PiOver4;
				selection = (int) angl + 1;
			}
		}
	}
}
