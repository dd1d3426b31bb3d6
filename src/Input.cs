/*
 * Turns gamepad activity into game actions. The base class gets two callbacks: one plays the menu
 * sound when it finishes finding a pad, the other receives each button press and release. Button
 * events and the per-frame stick direction from Update go to the first screen that claims them, in
 * the order map, shop, menus, intro, then the level, with the tool list also taking sticks in
 * Update. During the intro the real sticks are ignored and the main character is driven by
 * scripted directions chosen from the Intro flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Maximinus;
using Maximinus.Threading;

namespace Boulder
{
    /// <summary>
    /// Handles user input.
    /// </summary>
    public class Input : InputV3
    {
        /// <summary>
        /// The stick direction from the previous Update, kept so the shop can compare it with the
        /// current one.
        /// </summary>
        private Vector2 previousDirection = Vector2.Zero;

        /// <summary>
        /// Combined direction of all sticks, refreshed by every Update.
        /// </summary>
        public Vector2 CurrentDirectionAllSticks = Vector2.Zero;

        /// <summary>
        /// Initializes a new instance of the <see cref="Input"/> class.
        /// </summary>
        public Input() : base(endFindPadCB, ButtonActionCB) { }

        private static void endFindPadCB(GameTime gameTime)
        {
            AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
        }

        private static void ButtonActionCB(GameTime gameTime, Buttons b, Utils.Input.PressOrRelease pressOrRelease)
        {
            switch (b)
            {
                // The Back and Y cases run before the screen routing below, so these buttons are
                // also passed on to whichever screen is active.
                case Buttons.Back:
                    // Back opens the quit confirmation on release, only while gameplay is
                    // updating.
                    if (pressOrRelease == Utils.Input.PressOrRelease.Release
                        && Statics.UpdateGameplay)
                    {
                        AudioBoulder.PlaySFX(AudioBoulder.SFXID.Menu, Statics.mainChar);
                        Menus.ConfirmQuit.Enable();
                    }
                    break;
                case Buttons.Y:
                    // In the trial, pressing Y while the main menu purchase button is shown opens
                    // the marketplace.
                    if (Trial.IsTrial && pressOrRelease == Utils.Input.PressOrRelease.Press && Menus.PurchaseButtonMainMenu.Shown)
                        Utils.ShowMarketPlace_DontRaiseException(Statics.input.PlayerIndex);
                    break;
            }

            // While the map is shown it gets shoulder presses and every release; other presses are
            // dropped.
            if (Map.Instance.Shown)
            {
                if (pressOrRelease == Utils.Input.PressOrRelease.Press
                    && (b == Buttons.LeftShoulder
                     || b == Buttons.RightShoulder))
                {
                    Map.Instance.HandleInput(b);
                }

                if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                {
                    Map.Instance.HandleInput(b);
                }
            }
            else if (Shop.Instance.Shown)
            {
                // The shop, like the menus below, acts on releases only, so a held button fires
                // once when let go.
                if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                {
                    Shop.Instance.HandleInput(b);
                }
            }
            else
            {
                Menus menus;
                if (Menus.AcceptInput(out menus))
                {
                    if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                    {
                        Menus.HandleInput(menus, b);
                    }
                }
                else if (Level.IsIntro && Level.Instance.Loaded)
                {
                    if (b == Buttons.B && pressOrRelease == Utils.Input.PressOrRelease.Release) // skip intro
                    {
                        Boulder.Menus.DeferredLoadAndStartLevel(0, Boulder.Menus.MainMenu);
                    }
                }
                else if (Level.Instance != null && Level.Instance.Loaded)
                {
                    // In a loaded level, presses and releases act in pairs: B sets
                    // WantedActivateBis on press and clears it on release, and the tool list stays
                    // shown only while the right shoulder is held.
                    if (pressOrRelease == Utils.Input.PressOrRelease.Press)
                    {
                        switch (b)
                        {
                            case Buttons.A:
                            case Buttons.X:
                                {
                                    Statics.mainChar.HandleInput(b);
                                } break;
                            case Buttons.B:
                                {
                                    // While the character is being zombiefied, a B press clears
                                    // the flag instead of setting it.
                                    if (Statics.mainChar.IsBeingZombiefied)
                                    {
                                        Statics.mainChar.WantedActivateBis = false;
                                    }
                                    else Statics.mainChar.WantedActivateBis = true;
                                } break;
                            case Buttons.RightShoulder:
                                {
                                    // The tool list opens only while the character is alive,
                                    // ExitLocator lets gameplay update and no zombiefication is
                                    // under way.
                                    if (!GUI.ToolList.Instance.Shown
                                        && Statics.mainChar.Alive 
                                        && ExitLocator.UpdateGameplay
                                        && !Statics.mainChar.IsBeingZombiefied)
                                        GUI.ToolList.Instance.Shown = true;
                                } break;
                        }
                    }
                    else if (pressOrRelease == Utils.Input.PressOrRelease.Release)
                    {
                        switch (b)
                        {
                            case Buttons.Start:
                                // Start pauses on release, only for a living character while
                                // gameplay updates.
                                if (Statics.mainChar.Alive && Statics.UpdateGameplay)
                                    Boulder.Menus.Pause.Enable();
                                break;
                            case Buttons.B:
                                {
                                    Statics.mainChar.WantedActivateBis = false;
                                } break;
                            case Buttons.LeftShoulder:
                                {
                                    // Releasing the left shoulder hands it to the map even though
                                    // the map is not shown.
                                    if (Statics.mainChar.Alive 
                                        && !Statics.mainChar.IsBeingZombiefied)
                                        Map.Instance.HandleInput(b);                                    
                                } break;
                            case Buttons.RightShoulder:
                                {
                                   GUI.ToolList.Instance.Shown = false;
                                } break;
                        }
                    }
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The base update comes first; the combined direction is read only after it.
            base.Update(gameTime);

            CurrentDirectionAllSticks = InputV3.DirectionAllSticksCombined;

            if (Map.Instance.Shown)
            {
                Map.Instance.HandleInput(CurrentDirectionAllSticks, InputV3.Triggers);
            }
            else if (Shop.Instance.Shown)
            {
                // The shop receives both last frame's direction and this frame's.
                Shop.Instance.HandleInput(previousDirection, CurrentDirectionAllSticks);
            }
            else if (GUI.ToolList.Instance.Shown)
            {
                GUI.ToolList.Instance.HandleInput(CurrentDirectionAllSticks);
            }
            else
            {
                Menus menus;
                if (Menus.AcceptInput(out menus))
                {
                    Menus.HandleInput(menus, InputV3.DirectionAllSticksCombined);
                }
                else if (Level.IsIntro && Level.Instance.Loaded)
                {
                    // The scripted steps are tested in order and only the first match drives this
                    // chain; -Vector2.UnitX / 2 is (-0.5, 0), half a full left push.
                    if (Intro.PhoneRinging)
                        Statics.mainChar.HandleInput(-Vector2.UnitX / 2);
                    else if (Intro.phoneDialogFinished && !Intro.elevator1Reached)
                        Statics.mainChar.HandleInput(-Vector2.UnitX);
                    else if (Intro.cabin1CloseEnough && !Intro.cabin1HoppedInto)
                        Statics.mainChar.HandleInput(-Vector2.UnitX / 2);
                    else if (Intro.cabin1HoppedInto && !Intro.cabin1Finished)
                        Statics.mainChar.HandleInput(-Vector2.UnitY + Vector2.UnitX * 0.01f); // X adjustment, because sometimes space does not get pressed because you stay too long in the elevator.
                    else if (Intro.cabin1Finished && !Intro.cabin1HoppedOutOf)
                    {
                        // Both calls can happen in one frame: A is pressed while the elevator
                        // holds the character, and it walks right unless it has to wait for the
                        // second cabin.
                        if (PersistentEntities.ElevatorHasCatchedCharacter)
                            Statics.mainChar.HandleInput(Buttons.A);
                        if (!Intro.waitForCabin2)
                            Statics.mainChar.HandleInput(Vector2.UnitX);
                    }
                    else if (Intro.cabin1HoppedOutOf && !Intro.cabin2Finished && !Intro.V2RunAway) // go to second cabin slowlier after it was catched previously
                    {
                        if (!Intro.waitForCabin2)
                            Statics.mainChar.HandleInput(Vector2.UnitX * (PersistentEntities.ElevatorHasCatchedCharacter ? 0.55f : 1f));
                    }
                    else if (Intro.cabin2Finished && !Intro.moveToPlatform1Finished)
                    {
                        // While the elevator holds the character it presses A; otherwise it walks
                        // right at 0.4 of full input.
                        if (PersistentEntities.ElevatorHasCatchedCharacter)
                            Statics.mainChar.HandleInput(Buttons.A);
                        else
                            Statics.mainChar.HandleInput(Vector2.UnitX * 0.4f);
                    }
                    // Checked outside the chain, so the (-0.25, 0) input can be sent on top of one
                    // a step above already gave this frame.
                    if (Intro.V2RunAway)
                        Statics.mainChar.HandleInput(Vector2.UnitX * -0.25f);
                }
                else
                    Statics.mainChar.HandleInput(CurrentDirectionAllSticks);
            }
            // Stored whatever branch ran, so the shop sees the right previous direction on the
            // frame it opens.
            previousDirection = CurrentDirectionAllSticks;
        }
    }
}
