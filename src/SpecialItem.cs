/*
 * Places and draws the level's fixed items: the start door that opens the shop, the end door that
 * finishes the level, the exit animation above the end cell, and the intro phone with its dialog
 * bubble. LoadContent builds one shared instance of each, and any item made with useAutoDraw joins
 * a static list that Draw walks. Each door owns four panel sub-items that slide apart as the
 * player nears, and its Update opens the shop or ends the level when the player steps into it.
 * Reset moves the items to the current level's cells and publishes the door centres.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Maximinus;
using Maximinus.Audio;

namespace Boulder
{

    public class SpecialItem : ObjDrawUpdate
    {
        public enum ID
        {
            DoorStart   = 0,
            DoorEnd     = 1,
            Undef       = 2,
            Phone       = 3,
            Exit        = 4
        }

        /// <summary>
        /// Sheet region drawn for items without an animation; its size also sets worldRectangle and
        /// WorldPosCenter.
        /// </summary>
        private readonly Rectangle srcRect;
        private Animation2DPlayer anim;
        private Vector2 worldPos;
        public Vector2 WorldPosCenter { get { return worldPos + new Vector2(srcRect.Width / 2, srcRect.Height / 2); } }
        /// <summary>
        /// World-space box tested against the camera frustum before drawing.
        /// </summary>
        private Rectangle worldRectangle;
        private readonly ID Id;

        /// <summary>
        /// Door-only; its transition value spreads the panels apart.
        /// </summary>
        private ObjDrawUpdateWithTransition Transition;
        /// <summary>
        /// Screen-space shift added when drawing, set by the parent door to slide its panels.
        /// </summary>
        private Vector2 offset;
        private SpecialItem[] subItems;
        /// <summary>
        /// Whether the player stood in this door's trigger box on the previous update.
        /// </summary>
        private bool wasInTrigger;

        /// <summary>
        /// The door regions must be filled before any door is built, since each door copies them
        /// into its panels.
        /// </summary>
        private static Rectangle rectDoorL, rectDoorLL, rectDoorRR, rectDoorR, rectDoorOutside, rectBulle;
        private static Animation2DPlayer exitAnim, phoneAnim;

        /// <summary>
        /// World centres of the start and end doors, rewritten by Reset.
        /// </summary>
        public static Vector2 DoorShopPos, DoorEndPos;
        private static SpecialItem DoorStartOutline, DoorStartAnim, DoorExitOutline, DoorExitAnim, ExitAnim;
        public static SpecialItem PhoneAnim;

        /// <summary>
        /// Items built with useAutoDraw, in creation order; door panels are left out and drawn
        /// through their door.
        /// </summary>
        static private List<SpecialItem> items = new List<SpecialItem>();

        public static void LoadContent()
        {
            rectDoorL = Textures.Sheet.SourceRectangle("doorL");
            rectDoorLL = Textures.Sheet.SourceRectangle("doorLL");
            rectDoorR = Textures.Sheet.SourceRectangle("doorR");
            rectDoorRR = Textures.Sheet.SourceRectangle("doorRR");
            rectDoorOutside = Textures.Sheet.SourceRectangle("doorOutside");
            exitAnim.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.Sprites + "endSpriteAnim").Layers, 0.166f, true));
            DoorStartOutline = new SpecialItem(ID.Undef, rectDoorOutside, Vector2.Zero, false, true);
            DoorStartAnim = new SpecialItem(ID.DoorStart, rectDoorOutside, Vector2.Zero, true, true);
            DoorExitOutline = new SpecialItem(ID.Undef, rectDoorOutside, Vector2.Zero, false, true);
            DoorExitAnim = new SpecialItem(ID.DoorEnd, rectDoorOutside, Vector2.Zero, true, true);
            ExitAnim = new SpecialItem(ID.Exit, new Rectangle(0, 0, exitAnim.Animation.Layers[0].Tex.Width, exitAnim.Animation.Layers[0].Tex.Height), Vector2.Zero, false, true);
            phoneAnim.PlayAnimation(new Animation2D(MaximinusGame.ContentManager.Load<MaximinusDataTypes.TextureLayered>(Statics.Paths.Sprites + "phone").Layers, 0.0664f, true));
            // The phone sits at cell coordinates (36.5, 18.5) scaled by MapCellSize.
            PhoneAnim = new SpecialItem(ID.Phone, phoneAnim, new Vector2(36.5f, 18.5f) * Statics.MapCellSize, false, true);
            rectBulle = Textures.Sheet.SourceRectangle("bulle");
        }

        public static void Draw()
        {
            foreach (SpecialItem item in items)
                item.Draw(MaximinusGame.gameTime);
        }

        /// <summary>
        /// Write-only; recomputes the world rectangle and gives the same position to any door
        /// panels, so the whole door moves together.
        /// </summary>
        public Vector2 Position
        {
            set
            {
                this.worldPos = value;
                this.worldRectangle = new Rectangle((int)this.worldPos.X, (int)this.worldPos.Y, this.srcRect.Width, this.srcRect.Height);
                if (this.subItems != null)
                    foreach (SpecialItem subItem in this.subItems)
                        subItem.Position = value;
            }
        }

        /// <summary>
        /// The source rectangle is the full size of the first layer's texture, e.g. a 64 by 32
        /// first layer gives (0, 0, 64, 32).
        /// </summary>
        public SpecialItem(ID id, Animation2DPlayer anim, Vector2 worldPos, bool useAutoUpdate, bool useAutoDraw)
            : this(id, new Rectangle(0, 0, anim.Animation.Layers[0].Tex.Width, anim.Animation.Layers[0].Tex.Height), worldPos, useAutoUpdate, useAutoDraw)
        {
            this.anim = anim;
        }

        public SpecialItem(ID Id, Rectangle srcRect, Vector2 worldPos, bool useAutoUpdate, bool useAutoDraw) : base(useAutoUpdate, false)
        {
            // Door panels are built with useAutoDraw false, so only the door itself is listed.
            if (useAutoDraw)
                items.Add(this);

            this.Id = Id;
            this.srcRect = srcRect;
            // Position is set while subItems is still null; the panels get worldPos through their
            // own constructors instead.
            this.Position = worldPos;
            this.offset = Vector2.Zero;
            switch (Id)
            {
                case ID.DoorStart:
                case ID.DoorEnd:
                    this.Transition = new ObjDrawUpdateWithTransition(0.66f, false, true, false);
                    // Panel order matters: Update gives indexes 0 to 3 horizontal offsets of -16,
                    // -32, 16 and 32 times the shift.
                    this.subItems = new SpecialItem[4]
                    {
                        new SpecialItem(ID.Undef, SpecialItem.rectDoorLL, this.worldPos, false, false),
                        new SpecialItem(ID.Undef, SpecialItem.rectDoorL, this.worldPos, false, false),
                        new SpecialItem(ID.Undef, SpecialItem.rectDoorRR, this.worldPos, false, false),
                        new SpecialItem(ID.Undef, SpecialItem.rectDoorR, this.worldPos, false, false)
                    };
                    this.wasInTrigger = false;
                    break;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (CameraBoulder.Instance.FrustrumRectangle.Intersects(worldRectangle))
                switch (Id)
                {
                    case ID.DoorStart:
                    case ID.DoorEnd:
                        if (Id == ID.DoorEnd)
                        {
                            // ExitInSight sounds only on the frame the end door comes into view,
                            // if the character is alive and within 200 units of the camera focus;
                            // leaving view clears the shared flag so it can sound again.
                            if (!CanSeeEndDoor && Statics.mainChar.Alive && Vector2.Distance(Statics.mainChar.Position, CameraBoulder.Instance.Focus) < 200)
                                AudioBoulder.PlaySFX(AudioBoulder.SFXNoDoubleID.ExitInSight, Statics.mainChar);
                            CanSeeEndDoor = true;
                        }
                        foreach (SpecialItem subItem in this.subItems)
                            subItem.DrawSpecialItem();
                        break;
                    case ID.Exit:
                        // The position passed is the item's screen position plus half its size.
                        exitAnim.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, CameraBoulder.Instance.WorldToScreenPos(this.worldPos) + new Vector2(worldRectangle.Width / 2, worldRectangle.Height / 2), Statics.UpdateGameplay ? (byte)1 : (byte)0, 0f, SpriteEffects.None, 0f, Color.White);
                        break;
                    default:
                        DrawSpecialItem();
                        break;
                }
            else if (Id == ID.DoorEnd)
                CanSeeEndDoor = false;
        }
        static private bool CanSeeEndDoor = false;
        public void DrawSpecialItem()
        {
            // The phone is drawn only in the intro.
            if (Id == ID.Phone && !Level.IsIntro)
                return;
            Vector2 screenPos = (CameraBoulder.Instance.WorldToScreenPos(worldPos) + offset).RoundFloatPos();

            if (this.anim.Animation != null)
            {
                byte opacity = 1;
                sbyte sublayer = -1;
                if (Id == ID.Phone)
                {
                    // While ringing, the phone plays its animation; once ringing stops it shows
                    // its first layer as a still image centred on that layer's texture, with the
                    // dialog bubble over it during a dialog change.
                    opacity = (byte)((Intro.PhoneRinging && Statics.UpdateGameplay) ? 1 : 0);
                    if (!Intro.PhoneRinging)
                    {
                        sublayer = 0;
                        if (Intro.PhoneDialogChange.Transition > 0)
                        {
                            SpriteEffects spriteEffects = Intro.PhoneDialogStatus == 0 ? SpriteEffects.None : SpriteEffects.FlipHorizontally;
                            Vector2 pos = screenPos;
                            // Status 0 puts the bubble two bubble widths left of the phone and 35
                            // pixels up, unflipped; other statuses flip it and place it two bubble
                            // widths right of the main character, at the phone's height.
                            if (Intro.PhoneDialogStatus == 0)
                            {
                                pos.X -= rectBulle.Width * 2;
                                pos.Y -= 35;
                            }
                            else pos.X = (int)(CameraBoulder.Instance.WorldToScreenPos(Statics.mainChar.Position).X + rectBulle.Width * 2);
                            // The bubble is scaled by three times the dialog transition, and the
                            // text offset from its centre scales with the same value.
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, pos, rectBulle, Color.White, 0, new Vector2(rectBulle.Width / 2, rectBulle.Height / 2), Intro.PhoneDialogChange.Transition * 3, spriteEffects, 0f);
                            MaximinusGame.Draw2D.DrawString(Intro.PhoneDialogs[Intro.PhoneDialogStatus], pos - new Vector2((rectBulle.Width + 10) / 2, (rectBulle.Height + 6) / 2) * Intro.PhoneDialogChange.Transition, Color.Black, Intro.PhoneDialogChange.Transition);
                        }
                    }
                }
                else opacity = (byte)(Statics.UpdateGameplay ? 1 : 0);
                if (sublayer == -1)
                    this.anim.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, screenPos, opacity, 0f, SpriteEffects.None, 0f, Color.White);
                else
                    MaximinusGame.Draw2D.SpriteBatch.Draw(this.anim.Animation.Layers[sublayer].Tex, screenPos, null, Color.White, 0f, new Vector2(this.anim.Animation.Layers[sublayer].Tex.Width / 2, this.anim.Animation.Layers[sublayer].Tex.Height / 2), 1f, SpriteEffects.None, 0f);
            }
            else
                MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, screenPos, srcRect, Color.White);
        }

        public override void Update(GameTime gameTime)
        {
            if ((Id == ID.DoorStart || Id == ID.DoorEnd))
            {
                bool prevShown = this.Transition.Shown;
                this.Transition.Shown = Statics.mainChar.Alive && Vector2.Distance(Statics.mainChar.Position, this.WorldPosCenter) < 200;
                // The shift grows with the square of the transition: at 0.5 it is 0.25, putting
                // the panels at -4, -8, 4 and 8 pixels.
                Vector2 panelShift = Vector2.UnitX * (float)Math.Pow(this.Transition.Transition, 2.0);
                this.subItems[0].offset = panelShift * -16f;
                this.subItems[1].offset = panelShift * -32f;
                this.subItems[2].offset = panelShift * 16f;
                this.subItems[3].offset = panelShift * 32f;
                // The door sound plays on every change between shown and hidden, opening and
                // closing alike.
                if (prevShown != this.Transition.Shown)
                    AudioBoulder.PlaySFX(AudioBoulder.SFXID.DoorChange, Statics.mainChar);
                // The trigger box is centred 0.4 cells further along Y than the door centre and is
                // 20 units wide and 60 tall.
                Vector2 gap = Statics.mainChar.Position - (this.WorldPosCenter + Vector2.UnitY * Statics.MapCellSize * 0.4f);
                bool isInTrigger = Statics.mainChar.Alive && Math.Abs(gap.X) < 10 && Math.Abs(gap.Y) < 30;
                // Acts only on the frame the player enters the box; wasInTrigger keeps staying
                // inside from firing again.
                if (!this.wasInTrigger && isInTrigger)
                    if (Id == ID.DoorStart)
                        Shop.Instance.Enable(Shop.Mode.Shop);
                    // With zombies, the exit stays shut while any of them lives, and says so.
                    else if (Id == ID.DoorEnd && Main.V2Zombies && ExitLocator.FindDistanceZombie() != -1)
                    {
                        GUI.ZombiesRemainingStartTime = MaximinusGame.CurrentFrame;
                        GUI.Instance.uiBoxZombiesRemaining.Shown = true;
                    }
                    else if (Id == ID.DoorEnd)
                    {
                        // Unlocks the next level before choosing the end menu; the last level,
                        // number NbLevels - 1, gets its own menu.
                        Progression.Save(Level.Instance.LevelNumber);
                        if (Level.Instance.LevelNumber == Level.NbLevels - 1)
                            Menus.EndLastLevel.Enable();
                        else Menus.EndLevel.Enable();
                        AudioBoulder.PlaySFX(AudioBoulder.SFXID.ExitReached, Statics.mainChar);
                    }
                this.wasInTrigger = isInTrigger;
            }
        }

        static public void Reset()
        {
            if (!Level.IsIntro)
            {
                // Start door: the start cell's world position, plus the shop's door offset in
                // cells minus half a cell, then 4 off X and 6 off Y.
                Vector2 doorStartPos = CameraBoulder.Instance.LevelPosToWorldPos(Level.Instance.StartCell.RealPosInLevel) + Vector2.One * Statics.MapCellSize * (Utils.PointToVec2(StartShopPos.OffsetDoor) +
                    new Vector2(-0.5f, -0.5f)) - Vector2.UnitX * 4 - Vector2.UnitY * 6;
                DoorStartOutline.Position = doorStartPos;
                DoorStartAnim.Position = doorStartPos;
                DoorShopPos = DoorStartAnim.WorldPosCenter;
            }
            Vector2 endCellPos = CameraBoulder.Instance.LevelPosToWorldPos(Level.Instance.EndCell.RealPosInLevel);
            // The exit animation is centred on the end cell, then moved 2.5 cells toward lower Y.
            ExitAnim.Position = endCellPos - new Vector2(exitAnim.Animation.Layers[0].Tex.Width / 2, exitAnim.Animation.Layers[0].Tex.Height / 2) - Vector2.UnitY * Statics.MapCellSize * 2.5f;
            // The end door sits 43 units left of the end cell's position and 15 further along Y.
            Vector2 doorExitPos = endCellPos + Vector2.UnitY * 15 + Vector2.UnitX * -43;
            DoorExitOutline.Position = doorExitPos;
            DoorExitAnim.Position = doorExitPos;
            // AudioBoulder.Update reads this to mute music near the exit.
            DoorEndPos = DoorExitAnim.WorldPosCenter;
        }
    }
}
