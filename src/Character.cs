/*
 * Simulates and draws one platformer character in a cell-based level: the player, one of two
 * zombie kinds, or an intro-scene miner. Update runs once per frame and works in stages. It
 * applies gravity, queued jump and activation requests, velocity limits and collision tests
 * against level cells, then moves the character. It then checks for crushing solids and liquids,
 * which may call Kill, and advances the leg and body animation state machines. For non-zombies it
 * finishes by mining the selected neighbouring cell. HandleInput only stores wanted jump, activate
 * and direction values, and the next Update consumes them. Draw layers tools, legs, body, tie,
 * helmet, splash and blood using the same state, which is shared with global objects such as
 * Statics.mainChar, Tool.Current, Level.Instance and PersistentEntities.
 */
using System;
using Maximinus;
using BoulderDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Boulder
{
	/// <summary>
	/// One instance per character. Comparing against Statics.mainChar decides which instance counts
	/// deaths, resets tools and drives the intro miners.
	/// </summary>
	public class Character
	{
		public enum Type { Player, ZombieBasic, ZombieRedTie }
		protected readonly Type type;

		public Type ZombieType { get { return type; } }
		/// <summary>
		/// Every type except Player counts as a zombie. Intro miners are built with Type.Player, so
		/// they take the non-zombie paths unless IsIntroMiner is checked.
		/// </summary>
		private bool AmIZombie { get { return type != Type.Player; } }

		/// <summary>
		/// Set only by NewIntroMiner. It swaps in the intro animations and enables random pick-axe
		/// swings.
		/// </summary>
		private bool IsIntroMiner;
		private bool introMinerMineDown;
		private Point introResetPos;

		/// <summary>
		/// Passed to Animation2D for the mining, jump and burnt animations of every type.
		/// </summary>
		private const float animMineTime = 0.032f;
		private const float animCrushTime = 0.033366702f;

		public int Money;

		public Vector2 Position { get { return position; } }
		private Vector2 position;
		/// <summary>
		/// Teleport-style move: velocity is zeroed so no momentum carries over, and the cell
		/// position, outline and corners are refreshed at once.
		/// </summary>
		public Vector2 PositionChangeTeleport { set { position = value; velocity = Vector2.Zero; UpdateOnPositionChanged(); } }
		public Point PosLevel { get { return posInLevel; } }

		private Vector2 velocity;
		public bool Alive;
		private bool hasFeetOnTheGround;
		private bool veloSens; // true : right; false : left
		public bool VeloSens { get { return veloSens; } }
		private bool Swimming; // no swimming when dead !
		private bool HasMinedDuringThisSwing;
		/// <summary>
		/// Recomputed at the start of every Update. While true, gravity is off for that update and
		/// the run animations are kept instead of switching to idle.
		/// </summary>
		private bool SkippingGravityOverSmallHoles;
		private float wantedSteer { get { return wantedDirection.X; } }
		private Vector2 wantedDirection;
		public Vector2 WantedDirection { get { return wantedDirection; } }
		/// <summary>
		/// Visual-only offset added to the draw position. It is set when a ceiling hit snaps the
		/// character to a column, then shrinks by one pixel per update until it reaches zero.
		/// </summary>
		public Vector2 CheatOffsetPosition;
		private bool wantedJump;
		private bool wantedActivate;
		private bool wantedActivateBis; // This one allow permanent activation of tools (like gun)
		/// <summary>
		/// Writes are ignored while gameplay is paused during ExitLocator gameplay, or when the
		/// current tool inhibits this input. Only a real change while alive forwards Press or
		/// Release to the tool, so writing the same value again does not re-trigger it.
		/// </summary>
		public bool WantedActivateBis
		{
			get { return wantedActivateBis; }
			set
			{
				if (!Statics.UpdateGameplay && ExitLocator.UpdateGameplay)
				{
					return;
				}

				if (Tool.Current.InhibitActivateBis)
				{
					return;
				}

				if (value != wantedActivateBis && Alive)
				{
					Tool.Current.Activate(value ? Maximinus.Utils.Input.PressOrRelease.Press : Maximinus.Utils.Input.PressOrRelease.Release);
				}
				wantedActivateBis = value;
			}
		}
		private Drawing2D Draw2D { get { return MaximinusGame.Draw2D; } }
		private Point posInLevel;
		public Point CellSelected;
		/// <summary>
		/// Four corner points each, reused as buffers: the current outline, the outline at a tested
		/// future position, and an inset rectangle used for liquid checks.
		/// </summary>
		private Point[] CollisionCornersCurrent;
		private Point[] CollisionCornersNext;
		private Point[] CollisionCornersLiquids;
		/// <summary>
		/// Started when a non-zombie falls faster than 10.8 and stopped on any slower update.
		/// Landing hard after it has run FallMaxTime kills the character.
		/// </summary>
		private Timer fallDuringMaxVelo;
		private readonly float FallMaxTime = .350f;
		private readonly float SwimVeloMax = 5f;
		/// <summary>
		/// Kept in the range 0 to 1. It drops by 1/600 per update while swimming (600 updates from
		/// full to drowning) and refills by 1/240 otherwise.
		/// </summary>
		public float oxygenRemaining;
		private Vector2 splashPos;
		public ObjDrawUpdateWithTransition swimTransition;

		private int deathTime;
		/// <summary>
		/// Reset sets deathTime to -200, so this is already true after a reset. After a death it
		/// needs more than 120 frames to pass.
		/// </summary>
		public bool WaitAfterDeathFinished { get { return MaximinusGame.CurrentFrame - deathTime > 120; } }

		public Vector2 HelmetOffset;

		public float DebugRotation;
		private bool zombieficationSens; // true : Top to Bottom; false : Bottom to Top
		public int myZombieID;
		
		/// <summary>
		/// Upward velocities for auto-jumping a wall 1, 2 or 3 cells high. Index 2 is also used
		/// when headroom is short.
		/// </summary>
		private static readonly float[] AutoJumpValues = new[] { -7f, -7.5f, -8.5f };

		private Texture2D sprite;
		public bool IsVisible { get { return CameraBoulder.Instance.FrustrumRectangle.Intersects(outline); } }

		private MainState mainState;
		/// <summary>
		/// The body animation state. Crushed, Fallen, Drowning, Drowned and Burnt are set only by
		/// Kill; Zombiefication and EatingPlayer are entered from outside through public methods.
		/// </summary>
		public enum MainState { Run, Idle, Jump, ActivatePickAxle, Crushed, Fallen, Drowning, Drowned, Burnt, Zombiefication, EatingPlayer }
		
		private enum LegState { Run, Idle, Swim }
		private LegState legState;

		private Animation2DPlayer legAnimPlayer;
		private Animation2D legRun;
		private Animation2D legIdle;
		private Animation2D legSwim;
		private Animation2DPlayer mainAnimPlayer;
		private Animation2D mainRun;
		private Animation2D mainJump;
		private Animation2D mainIdle;
		private Animation2D mainActivatePickAxle;
		private Animation2D mainCrush;
		private Animation2D mainDrowning;
		private Animation2D mainDrowned;
		private Animation2D mainBurnt;
		private Animation2D mainZombiefication;
		private Animation2D mainEat;
		private Animation2DPlayer bloodAnimPlayer;
		private Animation2D bloodSide;
		private Animation2D bloodSplash;
		private Animation2DPlayer splashAnimPlayer;
		private Animation2D waterSplash;
		
		private Animation2D introAnimIdle;
		private Animation2D introAnimMining;
		private Animation2D introAnimCrush;

		/// <summary>
		/// Starts far in the past so that, before any jump, the jump-hold boost and the leg
		/// airborne check behave as if no jump was recent.
		/// </summary>
		private int jumpStartFrame = -100000;

		private readonly Vector2 origin;
		private readonly Vector2 animatedPartPos;
		private Rectangle outline = Rectangle.Empty;
		public Rectangle Outline { get { return outline; } }

		/// <summary>
		/// Static and set when a Player-type instance loads content, so all instances share one
		/// helmet source rectangle.
		/// </summary>
		private static Rectangle helmetIntro;

		public bool IsBeingZombiefied
		{
			get { return mainState == MainState.Zombiefication; }
		}

		/// <summary>
		/// Forces the facing direction and plays the eat animation. Update returns this zombie to
		/// Idle only once the main character is no longer alive.
		/// </summary>
		public void EatPlayer(bool newVeloSens)
		{
			OverrideVeloSens = newVeloSens;
			mainState = MainState.EatingPlayer;
			mainAnimPlayer.PlayAnimation(mainEat);
		}
		
		public bool MainAnimFinished { get { return mainAnimPlayer.IsFinished; } }

		/// <summary>
		/// Checks the playing animation rather than mainState, so it stays true as long as mainEat
		/// is playing.
		/// </summary>
		private bool IsEatingPlayer { get { return mainAnimPlayer.Animation == mainEat; } }

		public float VelocityY { get { return velocity.Y; } }
		
		private bool OverrideVeloSens { set { veloSens = value; } }

		public bool HasFeetOnTheGround
		{
			// Being carried by the elevator counts as grounded, so jumps are allowed while riding
			// it.
			get { return hasFeetOnTheGround || PersistentEntities.ElevatorHasCatchedCharacter; }
		}

		public int MainAnimFrameIndex { get { return mainAnimPlayer.FrameIndex; } }

		/// <summary>
		/// Alive stays false until Reset is called. The outline size comes from the player's idle
		/// sprite for every type, and its width is 2 pixels narrower than the sprite.
		/// </summary>
		public Character(bool useAutoDraw, Type type)
		{
			this.type = type;

			LoadContent();

			IsIntroMiner = false;

			sprite = Textures.Sprites.MainIdle.Layers[0].Tex;

			origin = new Vector2(sprite.Width / 2, sprite.Height / 2);

			outline.Width = sprite.Width;
			outline.Width -= 2; // avoid being rock sticky on the ground
			outline.Height = sprite.Height;

			// Half the screen size, rounded with Drawing2D.RoundFloatPos.
			animatedPartPos = Drawing2D.RoundFloatPos(Draw2D.ScreenSize / 2);

			CollisionCornersCurrent = new Point[4];
			CollisionCornersNext = new Point[4];
			CollisionCornersLiquids = new Point[4];

			swimTransition = new ObjDrawUpdateWithTransition(0.5f, false, true, false);

			Alive = false;
			Money = 0;
			fallDuringMaxVelo = new Timer(true);
		}

		/// <summary>
		/// Builds a Player-type character, then adds the three intro animations that Reset, Kill,
		/// LaunchActivate and the state machine use in place of the usual ones when IsIntroMiner is
		/// set.
		/// </summary>
		public static Character NewIntroMiner(Point resetPos)
		{
			var miner = new Character(false, Type.Player);
			miner.IsIntroMiner = true;
			miner.introResetPos = resetPos;
			miner.introAnimMining = new Animation2D(Textures.Sprites.IntroMinerActivatePickAxle.Layers, animMineTime, false);
			miner.introAnimIdle = new Animation2D(Textures.Sprites.IntroMinerIdle.Layers, 1f, true);
			miner.introAnimCrush = new Animation2D(Textures.Sprites.IntroMinerCrush.Layers, animCrushTime, false);
			return miner;
		}

		/// <summary>
		/// Reset first places the miner at the level start. This then moves it to half a cell left
		/// of the world position of its own reset cell and refreshes the derived position data.
		/// </summary>
		public void ResetIntroMiner()
		{			
			Reset();
			position = CameraBoulder.Instance.LevelPosToWorldPos(introResetPos) - Vector2.UnitX * Statics.MapCellSize / 2f;
			UpdateOnPositionChanged();
			introMinerMineDown = false;

		}

		/// <summary>
		/// Builds the animation set for this type. Zombies get no swim, drowning, drowned or
		/// pick-axe animations, and their eat animation reuses the idle frames at a much shorter
		/// frame time. mainZombiefication exists only for the player, and only when Main.V2Zombies
		/// is set.
		/// </summary>
		public void LoadContent()
		{
			switch (type)
			{
				case Type.ZombieBasic:
					legRun = new Animation2D(Textures.Sprites.ZombieLegsRun.Layers, 0.099f, true);
					legIdle = new Animation2D(Textures.Sprites.ZombieLegsIdle.Layers, 200f, true);
					mainRun = new Animation2D(Textures.Sprites.ZombieRun.Layers, 0.1f, true);
					mainJump = new Animation2D(Textures.Sprites.ZombieJump.Layers, animMineTime, false);
					mainIdle = new Animation2D(Textures.Sprites.ZombieIdle.Layers, 0.083f, true);
					mainCrush = new Animation2D(Textures.Sprites.ZombieCrush.Layers, animCrushTime, false);
					mainBurnt = new Animation2D(Textures.Sprites.ZombieBurnt.Layers, animMineTime, false);
					mainEat = new Animation2D(Textures.Sprites.ZombieIdle.Layers, 0.018444443f, true);
					break;
				case Type.ZombieRedTie:
					legRun = new Animation2D(Textures.Sprites.LegsRun.Layers, 0.099f, true);
					legIdle = new Animation2D(Textures.Sprites.LegsIdle.Layers, 200f, true);
					mainRun = new Animation2D(Textures.Sprites.ZombieRedTieRun.Layers, 0.1f, true);
					mainJump = new Animation2D(Textures.Sprites.ZombieRedTieJump.Layers, animMineTime, false);
					mainIdle = new Animation2D(Textures.Sprites.ZombieRedTieIdle.Layers, 0.083f, true);
					mainCrush = new Animation2D(Textures.Sprites.ZombieRedTieCrush.Layers, animCrushTime, false);
					mainBurnt = new Animation2D(Textures.Sprites.MainBurnt.Layers, animMineTime, false);
					mainEat = new Animation2D(Textures.Sprites.ZombieRedTieIdle.Layers, 0.018444443f, true);
					break;
				case Type.Player:
					legRun = new Animation2D(Textures.Sprites.LegsRun.Layers, 0.099f, true);
					legIdle = new Animation2D(Textures.Sprites.LegsIdle.Layers, 200f, true);
					legSwim = new Animation2D(Textures.Sprites.LegsSwim.Layers, 0.08f, false);
					mainRun = new Animation2D(Textures.Sprites.MainRun.Layers, 0.3f, true);
					mainJump = new Animation2D(Textures.Sprites.MainJump.Layers, animMineTime, false);
					mainIdle = new Animation2D(Textures.Sprites.MainIdle.Layers, 0.083f, true);
					mainActivatePickAxle = new Animation2D(Textures.Sprites.MainActivatePickAxle.Layers, animMineTime, false);
					mainCrush = new Animation2D(Textures.Sprites.MainCrush.Layers, animCrushTime, false);
					mainDrowning = new Animation2D(Textures.Sprites.MainDrowning.Layers, 0.128f, true);
					mainDrowned = new Animation2D(Textures.Sprites.MainDrowned.Layers, 0.080000006f, false);
					mainBurnt = new Animation2D(Textures.Sprites.MainBurnt.Layers, animMineTime ,false);

					helmetIntro = Textures.Sheet.SourceRectangle("helmet");

					if (Main.V2Zombies)
					{
						mainZombiefication = new Animation2D(Textures.Sprites.MainZombiefication.Layers, 0.083f, false);
					}
					break;
			}

			// The splash and blood effects are built for every type.
			waterSplash = new Animation2D(Textures.Sprites.WaterSplash.Layers, 100f/999f, false);
			bloodSplash = new Animation2D(Textures.Sprites.BloodSplash.Layers, 23.35669f / 200f, false);
			bloodSide = new Animation2D(Textures.Sprites.BloodSide.Layers, 23.35669f / 200f, false);

		}

		/// <summary>
		/// Clears the elevator catch and the RPG projectile, then respawns at the level's start
		/// cell shifted by the start shop's character offset.
		/// </summary>
		public void Reset()
		{
			PersistentEntities.ElevatorHasCatchedCharacter = false;
			PersistentEntities.ProjectileRPG.Alive = false;
			var resetPos = Level.Instance.StartCell.RealPosInLevel;
			resetPos.X += StartShopPos.OffsetChar.X;
			resetPos.Y += StartShopPos.OffsetChar.Y;
			Reset(resetPos);
		}

		public void Reset(Point resetPos)
		{
			// Places the position half a sprite size in from the cell's top-left corner. The
			// derived cell, outline and corners are refreshed before anything else reads them.
			position = origin + new Vector2(resetPos.X * Statics.MapCellSize, resetPos.Y * Statics.MapCellSize);
			UpdateOnPositionChanged();

			velocity = Vector2.Zero;

			hasFeetOnTheGround = false;
			veloSens = true;
			wantedDirection = Vector2.Zero;
			wantedJump = false;
			wantedActivate = false;
			wantedActivateBis = false;

			legState = LegState.Idle;
			legAnimPlayer.PlayAnimation(legIdle);

			mainState = MainState.Idle;
			mainAnimPlayer.PlayAnimation(IsIntroMiner ? introAnimIdle : mainIdle);

			CellSelected = CameraBoulder.TileInvalid;

			// Money and tool choice survive the reset when the menu asks for it. The pick-axe and
			// the per-tool state are reset either way.
			if (!Menus.DontResetMoneyAndTools)
			{
				Tool.ChangeTool(Tool.ID.None);
			}

			Tool.PickAxle.Reset();

			fallDuringMaxVelo.Stop();
			Swimming = false;
			oxygenRemaining = 1f;
			swimTransition.Shown = false;
			HasMinedDuringThisSwing = false;
			SkippingGravityOverSmallHoles = false;
			CheatOffsetPosition = Vector2.Zero;

			tieTransition = 0f;

			deathTime = -200;

			HelmetOffset = Vector2.Zero;
			DebugRotation = 0;

			if (!Menus.DontResetMoneyAndTools)
			{
				Shop.Instance.ResetIsBought();
			}

			Tool.ResetAll();

			// Set last, so the character is only alive once every field above is back to its
			// starting value.
			Alive = true;
		}

		/// <summary>
		/// Tie swing in the range -1 to 1. Its absolute value picks the tie frame in DrawTie, and
		/// its sign picks the flip.
		/// </summary>
		private float tieTransition;
		/// <summary>
		/// Ignored if the character is already dead or already turning. Alive stays true while the
		/// animation plays; Update's Zombiefication case later sets Alive to false and spawns a
		/// zombie item in the cell. The main character also hides and resets its tools.
		/// </summary>
		public void KillZombification(bool zombieficationSens)
		{
			if(!Alive || IsBeingZombiefied)
			{
				return;
			}

			if(this == Statics.mainChar)
			{
				Tool.PickAxle.Transition.Shown = false;
				Tool.Current.Reset();
				Tool.Current.Transition.Shown = false;
			}

			this.zombieficationSens = zombieficationSens;
			mainState = MainState.Zombiefication;
			mainAnimPlayer.PlayAnimation(mainZombiefication);
			bloodAnimPlayer.ReplayAnimation(bloodSide);
		}

		/// <summary>
		/// Must follow every write to position. It recomputes the level cell, centres the outline
		/// on the position and refills CollisionCornersCurrent, which Check_Interaction_Solid
		/// reads.
		/// </summary>
		private void UpdateOnPositionChanged()
		{
			posInLevel = CameraBoulder.Instance.WorldPosToLevelPos(Utils.Vec2ToPoint(position));
			outline.X = (int)position.X - (outline.Width / 2);
			outline.Y = (int)position.Y - (outline.Height / 2);
			Utils.Rectangle_GetCorners(outline, CollisionCornersCurrent);
		}

		/// <summary>
		/// A splash plays only if no splash is already running and one of the two cells above holds
		/// no liquid, so it happens near the surface rather than deep underwater. Entering water
		/// shows the oxygen transition; Check_Interaction_Liquids hides it again.
		/// </summary>
		private void SwimStateChanged()
		{
			if (Alive || mainState == MainState.Drowned)
			{
				if (splashAnimPlayer.Animation == null || splashAnimPlayer.IsFinished)
				{
					if (Level.Instance.GetCell(posInLevel.X, posInLevel.Y - 1).NbLiquids == 0 || Level.Instance.GetCell(posInLevel.X, posInLevel.Y - 2).NbLiquids == 0)
					{
						splashAnimPlayer.ReplayAnimation(waterSplash);
						splashPos = Position - Vector2.UnitY * Statics.MapCellSize / 4f;
						if (!IsIntroMiner)
						{
							AudioBoulder.PlaySFX(AudioBoulder.SFXID.Plouf, this);
						}
					}
				}
			}

			if (Swimming)
			{
				swimTransition.Shown = true;
			}
		}

		/// <summary>
		/// Only changes velocity; the position moves in the next Update.
		/// </summary>
		public void SetImpulse(Vector2 veloImpulse)
		{
			velocity += veloImpulse;
		}

		public Boolean Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2 velocityFactor)
		{
			return Test_NewPosition_CollisionAgainst_LevelGeometry(velocityFactor, false);
		}

		/// <summary>
		/// Returns true when blocked. velocityFactor picks which part of the move is tested: UnitY
		/// tests the vertical move only, One tests the full diagonal move, and Zero tests the
		/// current position. A quick test blocks on any non-empty cell instead of on cells that
		/// cannot receive a solid.
		/// </summary>
		public Boolean Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2 velocityFactor, bool quickTest_CenterPos_NoDynItems)
		{
			var newPos = position + (velocity * velocityFactor);
			if (mainState == MainState.Drowned)
			{
				// The main state rect and outline are different
				var outlineDrowned = new Rectangle((int)newPos.X - 16, (int)newPos.Y - 15, 33, 24);
				Utils.Rectangle_GetCorners(outlineDrowned, CollisionCornersNext);
			}
			else
			{
				var newOutline = new Rectangle((int)newPos.X - (outline.Width / 2), (int)newPos.Y - (outline.Width / 2), outline.Width, outline.Height);
				Utils.Rectangle_GetCorners(newOutline, CollisionCornersNext);
			}

			foreach (Point point in CollisionCornersNext)
			{
				var test = CameraBoulder.Instance.WorldPosToLevelPos(point);
				var cell = Level.Instance.GetCell(test);
				// Corners in hidden teleports and elevator tracks (where the cabin carries the
				// character) never count as blocked. A quick test blocks on anything that isn't empty.
				if ((quickTest_CenterPos_NoDynItems ? cell.BaseType != BaseType.Empty : !cell.CanReceiveNewSolid) && cell.BaseType != BaseType.HiddenTeleport && cell.BaseType != BaseType.Elevator)
				{
					return true;
				}
			}

			// Zombies are also blocked when the cell at the new centre refuses this zombie's ID.
			if (AmIZombie && !Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(newPos)).CanReceiveNewZombie(myZombieID))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Uses the outline shrunk by 5 pixels on each side. The character swims only when all four
		/// corners are in water. Acid or lava at any corner burns the character to death.
		/// </summary>
		private void Check_Interaction_Liquids()
		{
			Utils.Rectangle_GetCorners(new Rectangle(outline.X + 5, outline.Y + 5, outline.Width - 10, outline.Height - 10), CollisionCornersLiquids);

			int posInLiquidCount = 0;      // Summing obstacles is more accurate than a simple check of the top two
			int dynItemLiquidIndex;
			foreach (Point p in CollisionCornersLiquids)
			{
				dynItemLiquidIndex = Level.Instance.GetLiquid(p);
				if (dynItemLiquidIndex != -1)
				{
					switch (DynamicItem.items[dynItemLiquidIndex].LiquidType)
					{
						case LiquidType.Water:
							++posInLiquidCount;
							break;

						case LiquidType.Acid:
						case LiquidType.Lava:
						{
							// Inside the switch, continue skips to the next corner. After the
							// first burn Alive is false, so later corners do nothing more.
							if (!Alive) continue;

							Kill(Character.MainState.Burnt, null);

							break;
						}
					}
				}
			}

			// Swim update
			bool wasSwimming = Swimming;
			// A character being zombified never counts as swimming, even when fully in water.
			Swimming = (!IsBeingZombiefied && posInLiquidCount == 4);
			if (wasSwimming != Swimming)
			{
				SwimStateChanged();
			}

			if (Alive)
			{
				if (Swimming && !AmIZombie)
				{
					oxygenRemaining -= 1f / 600f;
					if (oxygenRemaining <= 0)
					{
						Kill(MainState.Drowning, null);
					}
				}
				else if (oxygenRemaining != 1f)
				{
					oxygenRemaining += 1f / 240f;
					if (oxygenRemaining >= 1f)
					{
						oxygenRemaining = 1f;
						swimTransition.Shown = false;
					}
				}
			}
			else
			{
				swimTransition.Shown = false;
			}

			// Oxygen low sound loop
			if (!AmIZombie)
			{
				// The warning loop plays while alive, swimming and below half oxygen, which is 300
				// updates after entering water with full oxygen.
				AudioBoulder.SFXloopStatuses[(int)AudioBoulder.SFXLOOPID.Warning] = Alive && Swimming && oxygenRemaining < 0.5f;
			}
		}

		/// <summary>
		/// Crushes the character when a current outline corner lies inside the world outline of the
		/// solid dynamic item in that corner's cell. After the first kill, Alive is false, so the
		/// other corners are skipped.
		/// </summary>
		private void Check_Interaction_Solid()
		{
			Cell cell;
			int dynItemSolidIndex;
			foreach (Point v in CollisionCornersCurrent)
			{
				if (Alive)
				{
					cell = Level.Instance.GetCell(CameraBoulder.Instance.WorldPosToLevelPos(v));
					dynItemSolidIndex = cell.SolidIndex;
					if (dynItemSolidIndex != -1)
					{
						// Kill character
						if (DynamicItem.items[dynItemSolidIndex].OutlineWorldCoord.Contains(v))
						{
							Kill(Character.MainState.Crushed, bloodSide);
						}
					}
				}
			}
		}

		/// <summary>
		/// Rotates the position by a quarter turn inside a level of DataSizeWithGravity cells, then
		/// snaps to the centre of the resulting cell. For example, if MapCellSize were 32, with
		/// sens true, X size 10 and position (40, 100), the new position is (320 - 100, 40) = (220,
		/// 40) before snapping.
		/// </summary>
		public void ChangeGravity(bool sens, Point DataSizeWithGravity)
		{
			// Calculate NewPos : See "Gravity changes" spreadsheets page.
			var newPos = sens ? new Vector2((DataSizeWithGravity.X * Statics.MapCellSize) - Position.Y, Position.X) : new Vector2(Position.Y, (DataSizeWithGravity.Y * Statics.MapCellSize) - Position.X);
			PositionChangeTeleport = Vector2.One * Statics.MapCellSize / 2 + CameraBoulder.Instance.LevelPosToWorldPos(CameraBoulder.Instance.WorldPosToLevelPos(newPos));
		}

		public void KillBloodExplosion()
		{
			Kill(MainState.Fallen, bloodSplash);
		}

		/// <summary>
		/// Does nothing if the character is already dead. It chooses sound and animation by death
		/// kind; in the intro, crush and fall sounds play only on screen. The main character adds
		/// to the level death count, resets the current tool and stamps deathTime for
		/// WaitAfterDeathFinished. Alive is cleared last.
		/// </summary>
		private void Kill(MainState newMainState, Animation2D bloodAnim)
		{
			if (!Alive)
			{
				return;
			}

			switch(newMainState)
			{
				case MainState.Burnt:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Burnt, this);
					mainAnimPlayer.PlayAnimation(mainBurnt);
					break;
				case MainState.Drowning:
					AudioBoulder.PlaySFX(AudioBoulder.SFXID.Drown, this);
					mainAnimPlayer.PlayAnimation(mainDrowning);
					legAnimPlayer.PlayAnimation(legRun);
					break;
				case MainState.Fallen:
				case MainState.Crushed:
					if (!Level.IsIntro || CameraBoulder.Instance.FrustrumRectangle.Intersects(outline))
					{
						AudioBoulder.PlaySFX(AudioBoulder.SFXID.Crushed, this);
					}
					mainAnimPlayer.PlayAnimation(IsIntroMiner ? introAnimCrush : mainCrush);
					break;
			}

			mainState = newMainState;

			if (bloodAnim != null)
			{
				bloodAnimPlayer.ReplayAnimation(bloodAnim);
			}

			if (this == Statics.mainChar)
			{
				++Level.Instance.DeathCount;
				Tool.Current.Reset();
				Tool.PickAxle.Transition.Shown = false;
				deathTime = MaximinusGame.CurrentFrame;
			}

			Alive = false;
		}

		public void Update(GameTime gameTime)
		{
			if (this == Statics.mainChar)
			{
				// Only the main character reseeds Utils' randomness: every 180 frames while alive
				// and every 60 while dead.
				if (MaximinusGame.CurrentFrame % (Alive ? 180 : 60) == 0)
				{
					Utils.RandomReset();
				}
			}

			// Without a found gamepad, nothing updates.
			if (!Statics.input.PadIndexFound)
			{
				return;
			}

			// Intro miners are updated here, but only while the main character's outline is inside
			// the camera frustum.
			if (Level.IsIntro && this == Statics.mainChar)
			{
				foreach (var miner in Intro.IntroMiners)
				{
					var camrect = CameraBoulder.Instance.FrustrumRectangle;
					if (camrect.Contains(outline))
					{
						miner.Update(gameTime);
					}
				}
			}

			// After the intro fall, the main character is frozen while swimming.
			if (Level.IsIntro && this == Statics.mainChar && Intro.fallFinished)
			{
				if (Swimming)
				{
					return;
				}
			}

			if (!AmIZombie)
			{
				if (Shop.Instance.Shown && Shop.Instance.CurrentMode == Shop.Mode.WaitBestTimesServer)
				{
					if (velocity != Vector2.Zero)
					{
						velocity = Vector2.Zero;
					}
				}

				// When paused or the level is not loaded, non-zombies stop here. Held
				// auto-activation is dropped only when ExitLocator gameplay is running.
				if (!Statics.UpdateGameplay || Level.Instance == null || !Level.Instance.Loaded)
				{
					if (wantedActivateBis)
					{
						if (ExitLocator.UpdateGameplay)
						{
							wantedActivateBis = false;
						}
					}
					return;
				}

				if (wantedActivateBis)
				{
					// Held RPG fire ends once its rate of fire refuses a shot.
					if (Tool.Current.Id == Tool.ID.RPG)
					{
						if (!Tool.Current.rateOfFire.CanShoot(false))
						{
							wantedActivateBis = false;
						}
					}
				}
			}

			SkippingGravityOverSmallHoles = false;
			float gravityScale = 1f;

			// Drowning stops gravity and damps motion by 5% per update. A drowned body rises
			// slowly in water and rests on land.
			switch(mainState)
			{
				case MainState.Drowning:
					gravityScale = 0f;
					velocity *= 0.95f;
					break;

				case MainState.Drowned:
					if (Swimming)
					{
						gravityScale = -0.1f;
					}
					else
					{
						velocity.Y = 0f;
						gravityScale = 1f;
					}
					break;

				default:
					// This skips a one-cell hole. The character must not be rising faster than
					// 0.3, must move at 4.455 or more (near the 4.5 cap), must have the cell
					// directly below open and the cells diagonally below on both sides solid.
					if (velocity.Y >= 0 && velocity.Y <= 0.3f && Math.Abs(velocity.X) >= 4.455f && !Level.Instance.GetCell(posInLevel.X - 1, posInLevel.Y + 1).CanReceiveNewSolid && !Level.Instance.GetCell(posInLevel.X + 1, posInLevel.Y + 1).CanReceiveNewSolid && Level.Instance.GetCell(posInLevel.X, posInLevel.Y + 1).CanReceiveNewSolid)
					{
						SkippingGravityOverSmallHoles = true;
						gravityScale = 0f;
					}
					break;
			}

			// Gravity adds 0.3 per update, capped at 12 downwards.
			velocity.Y += 0.3f * gravityScale;
			velocity.Y = Math.Min(velocity.Y, 12);

			if (Swimming)
			{
				// Above a speed of 5 in water, velocity shrinks by 5% per update and any sinking
				// faster than 1.2 eases toward 1.2.
				float veloLength = velocity.Length();
				if (veloLength > SwimVeloMax)
				{
					velocity *= 0.95f;
					if (velocity.Y > 1.2f)
					{
						velocity.Y = MathHelper.Lerp(velocity.Y, 1.2f, 0.05f);
					}
				}
			}

			// Add RPG effect force
			if (!AmIZombie)
			{
				// Adds the tool's pull force and the persistent entities' pull force every update.
				velocity += (Tool.Current.PullForce + PersistentEntities.PullForce);

				// Intro miners swing on their own whenever alive, not turning, and
				// Utils.OneChanceOutOf(4) returns true.
				if (wantedActivate || (IsIntroMiner && Alive && !IsBeingZombiefied && Utils.OneChanceOutOf(4)))
				{
					wantedActivate = false;
					LaunchActivate(gameTime);
				}
			}

			// A grounded or swimming jump starts at -9 * 0.4 = -3.6 and records jumpStartFrame. A
			// request in mid-air while still rising adds a boost of Lerp(0.9, 0, frames since the
			// jump / 15). For example, 5 frames after the jump the ratio is 1/3 and the boost is
			// 0.6; after 15 frames there is none.
			if (wantedJump)
			{
				wantedJump = false;
				if (Swimming || HasFeetOnTheGround)
				{
					AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Jumping, this);
					velocity.Y = -9f;
					if (mainState != MainState.ActivatePickAxle)
					{
						mainAnimPlayer.PlayAnimation(mainJump);
						mainState = MainState.Jump;
					}
					if (Swimming)
					{
						// The swim kick restarts only if the swim animation isn't playing or is
						// past half of its frames, so rapid presses don't keep resetting it.
						if (legAnimPlayer.Animation != legSwim || legAnimPlayer.FrameIndex > legSwim.FrameCount / 2)
						{
							legAnimPlayer.ReplayAnimation(legSwim);
							legState = LegState.Swim;
						}
					}
					velocity.Y *= 0.4f;
					jumpStartFrame = MaximinusGame.CurrentFrame;
				}
				else
				{ // Jump impulse
					if (velocity.Y < 0)
					{
						var ratio = (MaximinusGame.CurrentFrame - jumpStartFrame) / 15f;

						if (ratio < 1f)
						{
							velocity.Y -= MathHelper.Lerp(0.90000004f, 0f, ratio);
						}
					}
				}
				// Jumping drops the character from the elevator unless a catch change is running,
				// and records the frame.
				if (!AmIZombie && PersistentEntities.ElevatorHasCatchedCharacter && !PersistentEntities.ElevatorCatchChange.Started)
				{
					PersistentEntities.ElevatorHasCatchedCharacter = false;
					PersistentEntities.DroppedFromElevatorAt = MaximinusGame.CurrentFrame;
				}
			}

			// Limit velo
			velocity.Y = MathHelper.Clamp(velocity.Y, -12f, 12f);
			// Speeds above 4.5 are clamped. Below that, friction keeps 85% of the speed per update
			// on the ground and 92% in the air, for example 1.0 becomes 0.85 then 0.7225. Speeds
			// under 0.01 snap to zero so Idle can be reached.
			if (Math.Abs(velocity.X) > 4.5f)
			{
				velocity.X = MathHelper.Clamp(velocity.X, -4.5f, 4.5f);
			}
			else if (velocity.X != 0f)
			{
				velocity.X *= HasFeetOnTheGround ? 0.85f : 0.92f;
				if (Math.Abs(velocity.X) < 0.01f)
				{
					velocity.X = 0f;
				}
			}

			// Grounding is recomputed from scratch each update from the vertical collision test
			// below.
			hasFeetOnTheGround = false;
			// Check collision against vertical speed
			if (Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.UnitY))
			{
				// Test before kill
				hasFeetOnTheGround = velocity.Y >= 0;

				// On a ceiling hit with an open cell above, the character snaps to the column
				// centre, moved 4 pixels toward where it was. Half the remaining offset goes to
				// CheatOffsetPosition so the sprite slides over. For example, with centre 48 and X
				// 53 the new X is 52 and the offset is 0.5. velocity.Y is then lowered by 1.
				if (!HasFeetOnTheGround && Level.Instance.GetCell(posInLevel.X, posInLevel.Y - 1).CanReceiveNewSolid)
				{
					float centerX = CameraBoulder.Instance.LevelPosToWorldPos(posInLevel).X + Statics.MapCellSize / 2f;
					centerX += 4f * System.Math.Sign(position.X - centerX);
					CheatOffsetPosition = Vector2.UnitX * (position.X - centerX) / 2f;
					position.X = centerX;
					velocity.Y -= 1;

					UpdateOnPositionChanged();
				}

				// A non-fatal landing faster than 0.3 plays the jump animation, unless the
				// character is swinging, turning or eating.
				if (Alive && velocity.Y > .3f)
				{
					if (!AmIZombie && velocity.Y > 10.799999f && !Swimming && fallDuringMaxVelo.Started && fallDuringMaxVelo.IsFinished(MaximinusGame.gameTime))
					{
						Kill(Character.MainState.Fallen, bloodSplash);
					}
					else if (mainState != MainState.ActivatePickAxle && !IsBeingZombiefied && !IsEatingPlayer)
					{
						mainState = MainState.Jump;
						mainAnimPlayer.PlayAnimation(mainJump);
					}
				}

				// Moves vertical speed toward zero by 1 per step, setting it to zero once within
				// 1, until the move fits. This leaves the character just touching the surface. For
				// example, 7.4 is retested as 6.4, 5.4 and so on.
				do
				{
					if (Math.Abs(velocity.Y) > 1f)
					{
						velocity.Y -= Math.Sign(velocity.Y);
					}
					else
					{
						velocity.Y = 0;
					}
				} while (velocity.Y != 0f && Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.UnitY));
			}

			if (CheatOffsetPosition != Vector2.Zero)
			{
				if (Math.Abs(CheatOffsetPosition.X) > 1f)
				{
					CheatOffsetPosition.X -= Math.Sign(CheatOffsetPosition.X);
				}
				else
				{
					CheatOffsetPosition.X = 0f;
				}

				if (Math.Abs(CheatOffsetPosition.Y) > 1f)
				{
					CheatOffsetPosition.Y -= Math.Sign(CheatOffsetPosition.Y);
				}
				else
				{
					CheatOffsetPosition.Y = 0f;
				}
			}

			if (!AmIZombie)
			{
				// The timer starts once per high-speed fall and any slower update stops it, so
				// only a sustained fast fall is lethal on landing.
				if (velocity.Y > 10.799999f)
				{
					if (!fallDuringMaxVelo.Started)
					{
						fallDuringMaxVelo.Reset(MaximinusGame.gameTime, FallMaxTime);
					}
				}
				else
				{
					fallDuringMaxVelo.Stop();
				}
			}

			// Check collision against Horizontal (diag) speed
			if (Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.One))
			{
				// auto jump when going against a wall
				bool jumped = false;
				// Auto-jumping applies only in the intro or to zombies, and only when alive, not
				// swinging, moving sideways and with vertical speed exactly 0.
				if (Level.IsIntro || AmIZombie)
				{
					if (Alive && mainState != MainState.ActivatePickAxle && velocity.Y == 0f && velocity.X != 0f)
					{
						bool canJump = true;
						int wallX = posInLevel.X + Math.Sign(velocity.X);

						if (HasFeetOnTheGround)
						{
							// Looks up to 3 cells high. It stops at the first free cell in the
							// wall column while the character's own column stays free. Heights 1
							// to 3 use AutoJumpValues[l-1]. If the character's own column is not
							// free one cell above that height, the strongest value is used.
							for (int l = 1; !jumped && canJump && l <= 3; ++l)
							{
								canJump = Level.Instance.GetCell(posInLevel.X, posInLevel.Y - l).CanReceiveNewSolid;
								if (canJump && Level.Instance.GetCell(wallX, posInLevel.Y - l).CanReceiveNewSolid)
								{
									jumped = true;
									AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.Jumping, this);
									velocity.X = 0;
									if (!Level.Instance.GetCell(posInLevel.X, posInLevel.Y - l - 1).CanReceiveNewSolid)
									{
										velocity.Y = AutoJumpValues[2];
									}
									else
									{
										velocity.Y = AutoJumpValues[l - 1];
									}
								}
							}
						}
					}
				}

				// Without an auto-jump, horizontal speed drops to 20%, and to zero if the diagonal
				// move is still blocked.
				if (!jumped)
				{
					velocity.X *= .2f;
					if (Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.One))
					{
						velocity.X = 0f;
					}
				}
			}

			// While the elevator carries the player, the position follows the cabin and the
			// computed velocity is discarded.
			if (!IsIntroMiner && !AmIZombie && PersistentEntities.ElevatorHasCatchedCharacter)
			{
				position = PersistentEntities.ElevatorCabin.Position;
				velocity = Vector2.Zero;
			}
			else
			{
				position += velocity; // New position
			}

			// Refreshed before the interaction checks so they use the corners at the new position.
			UpdateOnPositionChanged();

			Check_Interaction_Solid();
			Check_Interaction_Liquids();

			// Overlapping any non-empty cell at the current position makes the character explode.
			// Zombies are exempt while the main character is being zombified.
			if (Alive && (!AmIZombie || !Statics.mainChar.IsBeingZombiefied) && (Test_NewPosition_CollisionAgainst_LevelGeometry(Vector2.Zero, true)))
			{
				KillBloodExplosion();
			}

			// Dead characters skip everything below. A drowning player switches to the drowned
			// animation after four loops of the drowning one.
			if (!Alive)
			{
				if (!AmIZombie && mainState == MainState.Drowning)
				{
					if (mainAnimPlayer.TotalFramesPlayed > mainDrowning.FrameCount * 4)
					{
						mainState = MainState.Drowned;
						mainAnimPlayer.PlayAnimation(mainDrowned);
					}
				}

				return;
			}

			// Steering sets facing. If no steering is wanted but the tool blocks direction input,
			// the raw stick still turns the player past a 0.2 dead zone.
			if (wantedSteer != 0f)
			{
				veloSens = wantedSteer > 0f;
			}
			else if (!AmIZombie && Tool.Current.InhibitDirection && Math.Abs(Statics.input.CurrentDirectionAllSticks.X) > 0.2f && !IsIntroMiner)
			{
				veloSens = Statics.input.CurrentDirectionAllSticks.X > 0f;
			}

			// >> Update new animation frame
			if (IsIntroMiner && hasFeetOnTheGround && veloSens && Level.Instance.GetCell(new Point(posInLevel.X + 1, posInLevel.Y)).BaseType == BaseType.Empty)
			{
				veloSens = false;
				if (!Main.V2Zombies)
				{
					var behindCell = Level.Instance.GetCell(new Point(posInLevel.X + 1, posInLevel.Y)).BaseType;
					if (behindCell == BaseType.Empty || behindCell == BaseType.Solid)
					{
						introMinerMineDown = true;
					}
				}
			}

			// Update legs
			switch (legState)
			{
				case LegState.Idle:
					if (velocity.X != 0f)
					{
						legState = LegState.Run;
						legAnimPlayer.PlayAnimation(legRun);
					}
					break;

				case LegState.Run:
					// Running legs stop when horizontal speed is zero, or when airborne more than
					// 10 frames after the last jump start, unless a small hole is being skipped.
					if (velocity.X == 0f || (!HasFeetOnTheGround && MaximinusGame.CurrentFrame - jumpStartFrame > 10 && !SkippingGravityOverSmallHoles))
					{
						legState = LegState.Idle;
						legAnimPlayer.PlayAnimation(legIdle);
					}
					break;
				case LegState.Swim:
					if (legAnimPlayer.IsFinished)
					{
						if (!Swimming || HasFeetOnTheGround)
						{
							legState = LegState.Idle;
							legAnimPlayer.PlayAnimation(legIdle);
						}
					}
					break;
			}

			// Update main
			switch (mainState)
			{
				case MainState.Idle:
					if (HasFeetOnTheGround && Math.Abs(velocity.X) > 0f)
					{
						mainAnimPlayer.PlayAnimation(mainRun);
						mainState = MainState.Run;
					}
					break;
				case MainState.Run:
					if (velocity.X == 0f || (!AmIZombie && !HasFeetOnTheGround && !SkippingGravityOverSmallHoles))
					{
						mainAnimPlayer.PlayAnimation(IsIntroMiner ? introAnimIdle : mainIdle);
						mainState = MainState.Idle;
					}
					break;

				case MainState.Jump:
				case MainState.ActivatePickAxle:
					// Jump and pick-axe swing are one-shot animations. When they finish, a moving
					// zombie goes back to running and everyone else goes to idle.
					if (mainAnimPlayer.IsFinished)
					{
						if (AmIZombie && velocity.X != 0f)
						{
							mainAnimPlayer.PlayAnimation(mainRun);
							mainState = MainState.Run;
						}
						else
						{
							mainAnimPlayer.PlayAnimation(IsIntroMiner ? introAnimIdle : mainIdle);
							mainState = MainState.Idle;
						}
					}
					break;

				case MainState.EatingPlayer:
					if (!Statics.mainChar.Alive)
					{
						mainState = MainState.Idle;
						mainAnimPlayer.PlayAnimation(mainIdle);
					}
					break;

				case MainState.Zombiefication:
					if (mainAnimPlayer.IsFinished)
					{
						Alive = false;
						++Level.Instance.DeathCount;
						deathTime = MaximinusGame.CurrentFrame;

						// Spawns the replacement zombie item in the cell the character died in:
						// the basic zombie in the intro, otherwise the red tie zombie.
						var cell = Level.Instance.GetCell(PosLevel);
						try
						{
							// If we just killed > 2 zombies, the creation of Zombie 3 yields an exception because Zombie 1 is still Trio_ZombiefyingBabyZombie_1
							cell.ZombieChange(new ZombieDynItem(cell, Level.IsIntro ? Type.ZombieBasic : Type.ZombieRedTie).ID, true);
						}
						catch (Exception e)
						{
							Utils.DebugOut(e.ToString());
						}
					}
					break;
			}
			// << Update new animation frame

			if (!AmIZombie)
			{
				// Vertical aim needs a vertical input larger than the horizontal one. downUp
				// (positive Y) picks the cell above and downDown (negative Y) the cell below.
				// sideways also holds for zero input, so a neutral stick picks the cell in front.
				var downAxis = Math.Abs(wantedDirection.Y) > 0f && Math.Abs(wantedDirection.Y) > Math.Abs(wantedDirection.X);
				var downUp = downAxis && wantedDirection.Y > 0f;
				var downDown = downAxis && wantedDirection.Y < 0f;
				var sideways = Math.Abs(wantedDirection.X) >= Math.Abs(wantedDirection.Y);

				// Mine around the player
				if (IsIntroMiner && introMinerMineDown)
				{
					sideways = false;
					downDown = true;
				}
				// The swing hits only once, and only on the right animation frame: from frame 8
				// downward, up to frame 7 upward, and from frame 5 sideways.
				var activateHasBeenDone_HitAxis = mainState == MainState.ActivatePickAxle && !HasMinedDuringThisSwing;
				var animFrame = mainAnimPlayer.FrameIndex;

				if (downDown)
				{
					CellSelected = new Point(PosLevel.X, PosLevel.Y + 1);
					activateHasBeenDone_HitAxis &= animFrame >= 8;
				}
				else if (downUp)
				{
					CellSelected = new Point(PosLevel.X, PosLevel.Y - 1);
					activateHasBeenDone_HitAxis &= animFrame <= 7;
				}
				else if (sideways)
				{
					CellSelected = new Point(PosLevel.X + (VeloSens ? 1 : -1), PosLevel.Y);
					activateHasBeenDone_HitAxis &= animFrame >= 5;
				}
				else
				{
					CellSelected = CameraBoulder.TileInvalid;
				}

				var cell = Level.Instance.GetCell(CellSelected);
				// A selected cell that can't be mined is cleared. On the hit frame, a solid in it
				// plays the unbreakable sound if on screen, and with V2Zombies a zombie in it
				// explodes.
				if (CellSelected != CameraBoulder.TileInvalid && !cell.IsMinable)
				{
					if (activateHasBeenDone_HitAxis)
					{
						if (cell.SolidIndex != -1 || cell.BaseType == BaseType.Solid)
						{
							if (CameraBoulder.Instance.FrustrumRectangle.Contains(Utils.Vec2ToPoint(Position)))
							{
								AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.MiningUnbreakable, this);
							}
						}
						if (Main.V2Zombies && cell.GetZombie(out var zombie)) zombie.KillExplosion();
					}
					CellSelected = CameraBoulder.TileInvalid;
				}

				// HasMinedDuringThisSwing makes sure one swing mines at most one cell.
				if (activateHasBeenDone_HitAxis && CellSelected != CameraBoulder.TileInvalid)
				{
					HasMinedDuringThisSwing = true;
					Level.Instance.MineCell(CellSelected);
				}
			}

		}

		/// <summary>
		/// Starts a swing and allows one more hit. Update calls this from a queued request or, for
		/// intro miners, at random.
		/// </summary>
		private void LaunchActivate(GameTime gameTime)
		{
			mainState = MainState.ActivatePickAxle;
			HasMinedDuringThisSwing = false;
			mainAnimPlayer.PlayAnimation(IsIntroMiner ? introAnimMining : mainActivatePickAxle);
		}

		/// <summary>
		/// While dead, A resets the character once the death animation is finished and the
		/// post-death wait has passed. While being zombified, input is ignored. Otherwise A queues
		/// a jump and X queues a swing for the next Update.
		/// </summary>
		public void HandleInput(Buttons button)
		{
			if (!Alive)
			{
				if (button == Buttons.A && mainAnimPlayer.IsFinished && WaitAfterDeathFinished)
				{
					Reset();
				}
				return;
			}

			if (IsBeingZombiefied)
			{
				return;
			}

			switch (button)
			{
				case Buttons.A:
					if (!AmIZombie && !Tool.Current.InhibitDirection)
					{
						wantedJump = true;
					}
					break;

				case Buttons.X:
				{
					if (mainState != MainState.ActivatePickAxle && !AmIZombie && !Tool.Current.InhibitDirection)
					{
						wantedActivate = true;
					}

					break;
				}
			}

			
		}

		/// <summary>
		/// Non-zombies clear their direction when dead, paused or when the tool blocks direction.
		/// Steering adds 0.9 per call per unit of input; Update clamps horizontal speed at 4.5.
		/// Turning characters lose a quarter of their horizontal speed per call.
		/// </summary>
		public void HandleInput(Vector2 dir)
		{
			if (!AmIZombie)
			{
				if (!Alive || Tool.Current.InhibitDirection || !Statics.UpdateGameplay)
				{
					wantedDirection = Vector2.Zero;
					return;
				}
			}

			if ((!Tool.Current.InhibitDirection) || Tool.Current.Id != Tool.ID.RPG)
			{
				wantedDirection = dir;
			}

			if (wantedSteer != 0)
			{
				velocity.X += wantedSteer * 4.5f * 0.2f;
			}

			if (IsBeingZombiefied)
			{
				velocity.X *= 0.75f;
			}
		}

		/// <summary>
		/// Draws in layers: tools below, legs, body, tie, helmet, tools above, then splash and
		/// blood. The main character also draws the intro miners, warning sign and falling pick-axe
		/// before itself.
		/// </summary>
		public void Draw(GameTime gameTime)
		{
			if (Level.IsIntro && this == Statics.mainChar)
			{
				MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW INTRO MINERS", Color.Bisque);
				foreach (var miner in Intro.IntroMiners)
				{
					var camrect = CameraBoulder.Instance.FrustrumRectangle;
					if (camrect.Contains(outline))
					{
						miner.Draw(gameTime);
					}
				}

				if (CameraBoulder.Instance.FrustrumRectangle.Intersects(Intro.WarningWorldRectangle))
				{
					var warningPos = CameraBoulder.Instance.LevelPosToScreenPos(new Point(39, 93));
					MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, warningPos, Intro.WarningAccidents, Color.White);
					MaximinusGame.Draw2D.DrawStringWithSelectEffect(Intro.daysRandom.ToString("0"), warningPos + new Vector2(140f, 13f), Color.Black, new Color(230, 0, 0), 2f, 1f);
				}

				if (Intro.fallFinished && !Intro.AllFinished)
				{
					// As the ratio from Timer.Ratio goes from 0 to 1, the pick-axe falls from 400
					// above the screen to 100 below it and spins five full turns. At the end it
					// plays the splash sound and marks the intro finished, so this happens once.
					float pickaxeRatio = Timer.Ratio(gameTime, Intro.pickaxeStartTime, 3d);                  
					MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, new Vector2(Draw2D.ScreenSize.X / 2, MathHelper.Lerp(-400, Draw2D.ScreenSize.Y + 100, pickaxeRatio)), Tool.PickAxle.iconRect, Color.White, pickaxeRatio * MathHelper.TwoPi * -5f, Utils.PointToVec2(Shop.IconSize) * 0.5f, 1f, SpriteEffects.None, 0f);
					if (pickaxeRatio >= 1f)
					{
						AudioBoulder.PlaySFX(AudioBoulder.SFXID.Plouf, this);
						Intro.AllFinished = true;
					}
				}
				MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW INTRO MINERS");                                               
			}

			if (!IsIntroMiner && !AmIZombie)
			{
				MaximinusGame.Debug_TimeRuler_BeginMark(2, "DRAW CHAR", Color.Peru);
			}

			float rotation = DebugRotation;
			// Facing right flips the sprites horizontally.
			var effect = veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None;

			float mainSpeed = 1;

			switch (mainState)
			{
				case MainState.Run:
					// The run animation plays at a speed set by horizontal speed, a fall death at
					// double speed, and everything else at 1. Draw passes 0 while gameplay is
					// paused.
					mainSpeed = Math.Abs(velocity.X);
					break;

				case MainState.Fallen:
					mainSpeed = 2;
					break;
			}

			var displayPos = Drawing2D.RoundFloatPos(CameraBoulder.Instance.WorldToScreenPos(Position));
			var animPos = displayPos + CheatOffsetPosition;

			if (AmIZombie)
			{
				animPos.Y += 1; // AfterEffect : Trying to adjust the position of the anims
			}

			// Once the player has fully turned (dead but still in the Zombiefication state), the
			// body is not drawn; only the remaining blood and the tools are.
			if (!AmIZombie && !Alive && IsBeingZombiefied)
			{
				if (!bloodAnimPlayer.IsFinished)
				{
					DrawBloodAnimZombiefied(gameTime, animPos);
				}

				Tool.Current.DrawBelowCharacter(displayPos, veloSens, mainState, CheatOffsetPosition);
				Tool.Current.DrawAboveCharacter(displayPos, veloSens, mainState, CheatOffsetPosition);
				return;
			}

			if (!AmIZombie && !IsIntroMiner)
			{
				Tool.Current.DrawBelowCharacter(displayPos, veloSens, mainState, CheatOffsetPosition);
				if (Main.V2Zombies || !Level.IsIntro)
				{
					Tool.PickAxle.DrawBelowCharacter(displayPos, veloSens, mainState, CheatOffsetPosition);
				}
			}

			// Legs are drawn only while alive or drowning. Running legs play at a speed set by
			// horizontal speed and freeze while gameplay is paused.
			if (Alive || mainState == MainState.Drowning)
			{
				float legSpeed = 1;

				if (Statics.UpdateGameplay)
				{
					if (legState == LegState.Run)
					{
						legSpeed = Math.Abs(velocity.X);
					}
				}
				else
				{
					legSpeed = 0;
				}

				legAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, animPos, legSpeed, rotation, veloSens ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f, Color.White);
			}

			mainAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, animPos, Statics.UpdateGameplay ? mainSpeed : 0, rotation, effect, 0f, Color.White);

			if (type == Type.Player || type == Type.ZombieRedTie)
			{
				DrawTie(gameTime, animPos, rotation);
			}

			// The intro helmet is drawn on intro miners when V2Zombies is set, and on the player
			// otherwise. It rotates more the further it is offset.
			if (!AmIZombie && Level.IsIntro && (Main.V2Zombies ? IsIntroMiner : !IsIntroMiner))
			{
				Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, animPos + HelmetOffset, helmetIntro, Color.White, HelmetOffset.Length() * 0.1f, new Vector2(helmetIntro.Width / 2, helmetIntro.Height / 2), 1, effect, 0);
			}

			if (type == Type.Player)
			{
				if (!IsIntroMiner)
				{
					Tool.Current.DrawAboveCharacter(displayPos, veloSens, mainState, CheatOffsetPosition);
				}
				if (Main.V2Zombies || !Level.IsIntro)
				{
					Tool.PickAxle.DrawAboveCharacter(displayPos, veloSens, mainState, CheatOffsetPosition);
				}
			}

			if (splashAnimPlayer.IsPlaying)
			{
				splashAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, CameraBoulder.Instance.WorldToScreenPos(splashPos), 1, 0, SpriteEffects.None, 0, Color.White);
			}

			// Blood from a turning character is drawn positioned for the turn. Blood from other
			// deaths is drawn with a vertical mirror.
			if (bloodAnimPlayer.IsPlaying)
			{
				if (IsBeingZombiefied)
				{
					DrawBloodAnimZombiefied(gameTime, animPos);
				}
				else if (!Alive)
				{
					bloodAnimPlayer.DrawWithVerticalMirror(gameTime, Draw2D.SpriteBatch, animPos, 0f);
				}
			}

			if(!IsIntroMiner && !AmIZombie)
			{
				MaximinusGame.Debug_TimeRuler_EndMark(2, "DRAW CHAR");
			}
		}

		/// <summary>
		/// No tie is drawn for intro miners or dead-body states. tieTransition gains 0.025 times
		/// horizontal speed per draw above a speed of 2, and otherwise shrinks by 10%. The frame
		/// index is its absolute value times the last tie frame index. Because this runs in Draw,
		/// the swing advances per drawn frame.
		/// </summary>
		private void DrawTie(GameTime gameTime, Vector2 displayPos, float rotation)
		{
			if (IsIntroMiner)
			{
				return;
			}

			switch (mainState)
			{
				case MainState.Crushed:
				case MainState.Fallen:
				case MainState.Drowned:
				case MainState.Burnt:
				{
					return;
				}
				default:
				{
					if (Statics.UpdateGameplay)
					{
						if (Math.Abs(velocity.X) > 2f)
						{
							tieTransition += velocity.X * .025f;
						}
						else
						{
							tieTransition *= 0.9f;
						}
					}
					tieTransition = MathHelper.Clamp(tieTransition, -1f, 1f);
					var frameNumber = Math.Abs((int) (tieTransition * (Textures.Sprites.Tie.Layers.Length - 1)));
					// At full swing the frame pulses back by 0 to 3 frames: the pulsing ratio is
					// mapped to 1/8 to 7/8 and then multiplied by 4.
					if (Statics.UpdateGameplay && frameNumber == Textures.Sprites.Tie.Layers.Length - 1)
					{
						var pulsingRatio = MaximinusGame.PulsingRatio(gameTime, 0.3f);
						pulsingRatio = MathHelper.Lerp(1f / 8f, 7f / 8f, pulsingRatio);
						frameNumber -= (int) (pulsingRatio * 4f);
					}

					MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sprites.Tie.Layers[frameNumber].Tex, Drawing2D.RoundFloatPos(displayPos), null, Color.White, rotation, Vector2.One * (Textures.Sprites.Tie.Layers[0].Tex.Width / 2), 1f, tieTransition > 0f ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0f);
					break;
				}
			}
		}

		private void DrawBloodAnimZombiefied(GameTime gameTime, Vector2 displayPos)
		{
			// Blood is drawn three quarters of a cell above the character and flipped vertically
			// when zombification runs from bottom to top.
			bloodAnimPlayer.Draw(gameTime, Draw2D.SpriteBatch, displayPos - Vector2.UnitY * Statics.MapCellSize * 3 / 4, zombieficationSens ? SpriteEffects.None : SpriteEffects.FlipVertically, 0f);
		}
	}

}
