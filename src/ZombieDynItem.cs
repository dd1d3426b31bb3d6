/*
 * Wraps a Character as a zombie that is registered in DynamicItem.zombieItems instead of moving on
 * the falling-item grid. Each Update advances the character, moves the zombie's registration
 * between cells as it walks, and runs a state machine. That machine picks a horizontal direction,
 * scaled by a per-zombie speed, and passes it to the character as input. Outside the intro the
 * zombie rests, wanders, chases a nearby player and sticks to the player on contact; in the intro
 * it walks toward lower X and latches onto intro miners instead.
 */
using BoulderDataTypes;
using Maximinus;
using Microsoft.Xna.Framework;
using System;

namespace Boulder
{
    public class ZombieDynItem  : DynamicItem
    {
        enum State
        {
            Rest,
            Wander,
            Attack,
            StuckOnPlayer
        }

        const float maxSpeed = 0.25f;

        Character character;
        State state;
        double stateChangeTime;
        Vector2 OffsetStuckOnPlayer;
        Character MinerBeingEaten;
        readonly float speed;
        int deathTime;

        /// <summary>
        /// The full-cell texture passes the size check, and SolidType.Empty with no liquid sends
        /// the item to zombieItems, so ID is its index there.
        /// </summary>
        public ZombieDynItem(Cell MyParentCell, Character.Type zombieType) : base(MyParentCell, new Rectangle(0, 0, Statics.MapCellSize, Statics.MapCellSize), SolidType.Empty, Color.Transparent)
        {

            character = new Character(false, zombieType);
            character.myZombieID = ID;
            character.Reset(PosInLevel);
            // Teleports the character a sixth of a cell below its reset position.
            character.PositionChangeTeleport = character.Position + Vector2.UnitY * Statics.MapCellSize / 6f;
            // Intro zombies all use maxSpeed. Others get a random speed between half and full, so
            // a ratio of 0.5 gives 0.1875.
            speed = MathHelper.Lerp(maxSpeed / 2, maxSpeed, Level.IsIntro ? 1 : Utils.RandomRatio);
            OffsetStuckOnPlayer = Vector2.Zero;
            deathTime = -1;
            ChangeState(State.Rest);
        }

        public override void Draw()
        {
            character.Draw(MaximinusGame.gameTime);
        }

        public override void Update()
        {
            if (Level.IsIntro && !Intro.V2watchingZombies) return;
            character.Update(MaximinusGame.gameTime);
            Cell c = Level.Instance.GetCell(character.PosLevel);
            // Keeps cell membership in step with the character: the zombie is removed from the old
            // cell before being added to the new one.
            if(c != MyParentCell)
            {
                // On retire
                MyParentCell.ZombieChange(ID, false);
                // On change de cell
                MyParentCell = c;
                // On ajoute
                MyParentCell.ZombieChange(ID, true);
            }
            if (character.Alive)
                UpdateAI();
            else
            {
                // Stores the first dead frame. Once more than 120 frames have passed, every later
                // Update removes the zombie from its cell again.
                if (deathTime == -1) deathTime = MaximinusGame.CurrentFrame;
                else
                    if (MaximinusGame.CurrentFrame - deathTime > 120)
                    MyParentCell.ZombieChange(ID, false);
            }
        }
        public void ChangeGravity(bool sens, Point DataSizeWithGravity)
        {
            character.ChangeGravity(sens, DataSizeWithGravity);
        }

        private void UpdateAI()
        {
            if(!Level.IsIntro && Statics.mainChar.Alive && state != State.StuckOnPlayer)
            {
                // isOnRight is true when the zombie's X is smaller than the player's, and the same
                // flag goes to both characters. The stored offset lets StuckOnPlayer keep the
                // zombie at the same relative position.
                if (character.Outline.Intersects(Statics.mainChar.Outline))
                {
                    OffsetStuckOnPlayer = character.Position - Statics.mainChar.Position;
                    bool isOnRight = OffsetStuckOnPlayer.X < 0;
                    character.EatPlayer(isOnRight);
                    Statics.mainChar.KillZombification(isOnRight);
                    ChangeState(State.StuckOnPlayer);
                }
            }

            // dir starts as the zombie's speed along X, and each branch multiplies it by 1, -1 or
            // 0 to pick a direction or stop.
            Vector2 dir = Vector2.UnitX * speed;
            //Aversion des bords de la Zone de départ (si obstacle en face, dans le sens contraire)
            if (state != State.StuckOnPlayer && Level.Instance.TooCloseFromStartPos(character.PosLevel, 2))
            {
                // Inside the inner radius, or when facing a cell that refuses a solid, the zombie
                // heads away from the start cell's column; the sign of the X difference is 0 in
                // the same column. Otherwise it keeps its current facing.
                if (Level.Instance.TooCloseFromStartPos(character.PosLevel) || !Level.Instance.GetCell(new Point(character.PosLevel.X + (character.VeloSens ? 1 : -1), character.PosLevel.Y)).CanReceiveNewSolid)
                {
                    // Fuire la zone de départ
                    dir *= Math.Sign(character.PosLevel.X - Level.Instance.StartCell.RealPosInLevel.X);
                }
                else
                {
                    // Hop, demi tour des familles
                    dir *= character.VeloSens ? 1 : -1;
                }
            }
            else if (Level.IsIntro)
            {
                // Sets the intro flag the first time the zombie's column is 51 or less.
                if (!Intro.V2RunAway && character.PosLevel.X <= 51) Intro.V2RunAway = true;
                switch (state)
                {
                    case State.StuckOnPlayer:
                        dir *= 0;
                        if (!MinerBeingEaten.Alive)
                            ChangeState(State.Rest);
                        break;
                    default:
                        foreach (Character c in Intro.IntroMiners)
                        {
                            if (state != State.StuckOnPlayer && c.Alive)
                            {
                                if (character.Outline.Intersects(c.Outline))
                                {
                                    ChangeState(State.StuckOnPlayer);
                                    dir *= 0;
                                    character.EatPlayer(false);
                                    c.KillZombification(false);
                                    MinerBeingEaten = c;
                                }
                            }
                        }
                        // Without contact, intro zombies walk toward lower X.
                        if (state != State.StuckOnPlayer) dir *= -1;
                        break;
                }
            }
            else
            {
                switch (state)
                {
                    case State.Rest:
                        dir *= 0;
                        // After more than one second of rest, wandering can start only on
                        // animation frame 0, with a 1 in 3 chance on each such update, in a random
                        // direction.
                        if (CurrentStateDuration > 1f)
                        {
                            if (character.MainAnimFrameIndex == 0 && Utils.OneChanceOutOf(3))
                            {
                                ChangeState(State.Wander);
                                dir *= Utils.RandomBool ? 1 : -1;
                            }
                        }
                        break;
                    case State.Wander:
                        if (IsPlayerInRange)
                        {
                            ChangeState(State.Attack);
                            break;
                        }
                        dir *= character.VeloSens ? 1 : -1;
                        // Each update has a 1 in 100 chance to either reverse or go back to rest.
                        if (Utils.OneChanceOutOf(100))
                        {
                            if (Utils.RandomBool)
                                dir *= -1;
                            else
                                ChangeState(State.Rest);
                        }
                        break;
                    case State.Attack:
                        // Chases toward the player's column while in range and gives up with a 1
                        // in 500 chance per update.
                        if (IsPlayerInRange && !Utils.OneChanceOutOf(500))
                        {
                            dir *= Math.Sign(Statics.mainChar.PosLevel.X - character.PosLevel.X);
                        }
                        else
                            ChangeState(State.Rest);
                        break;
                    case State.StuckOnPlayer:
                        dir *= 0;
                        // Stays glued at the offset captured on contact until the player dies,
                        // then wanders off in a random direction.
                        if (!Statics.mainChar.Alive)
                        {
                            ChangeState(State.Wander);
                            dir *= Utils.RandomBool ? 1 : -1;
                        }
                        else
                            character.PositionChangeTeleport = Statics.mainChar.Position + OffsetStuckOnPlayer;
                        break;
                    default:
                        break;
                }
            }

            character.HandleInput(dir);
        }

        private void ChangeState(State newState)
        {
            state = newState;
            stateChangeTime = MaximinusGame.gameTime.TotalGameTime.TotalSeconds;
        }

        private float CurrentStateDuration
        {
            get
            {
                return (float)(MaximinusGame.gameTime.TotalGameTime.TotalSeconds - stateChangeTime);
            }
        }

        private bool IsPlayerInRange
        {
            get
            {
                // Compares level positions, not pixels; the player is in range below a distance of
                // 20.
                return Statics.mainChar.Alive && (Utils.PointDistance(Statics.mainChar.PosLevel, character.PosLevel) < 20);
            }
        }

        public Character.Type ZombieType
        {
            get
            {
                return character.ZombieType;
            }
        }

        public bool IsZombieAlive
        {
            get
            {
                return character.Alive;
            }
        }

        /// <summary>
        /// The kill count rises only if the character was still alive when called.
        /// </summary>
        public void KillExplosion() { if (character.Alive) { character.KillBloodExplosion(); Level.Instance.KillCount++; } }
    }
}
