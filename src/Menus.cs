/*
 * Builds and drives the game's menus (pause, confirmation dialogs, main menu, level choice,
 * credits, end-of-level screens), the animated title screen and the purchase button. LoadContent
 * must run first: it creates AllMenus, which the private constructor appends every instance to,
 * and loads the textures that drawing relies on. Input code calls AcceptInput to find the first
 * shown menu, then passes buttons and stick direction to the two HandleInput overloads. Confirming
 * a restart, a level load or a return to the main menu only sets a static deferred flag and starts
 * the fade to black. DrawAll carries the action out once the menu has slid away and the fade is
 * complete, and UpdateGameplay reports false while any flag is pending or any menu is shown.
 */
using System;
using System.Text;
using Maximinus;
using System.Collections.Generic;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MaximinusDataTypes;

namespace Boulder {
    /// <summary>
    /// One instance per menu screen: a vertical list of rows with its own slide transition, sized
    /// background box and animated pointer; instances are created only in LoadContent through the
    /// private constructor.
    /// </summary>
    public class Menus {
        
        /// <summary>
        /// HandleInput and DrawAll branch on this value rather than on which static field holds the
        /// instance.
        /// </summary>
        enum ID { Pause, ConfirmRestartLevel, ConfirmQuit, ConfirmMainMenu, EndLevel, EndLastLevel, ChooseLevel, Credits, Main }
        /// <summary>
        /// Action run when A is pressed on a row. Level-choice rows store a level number cast to
        /// this type, so level 0 equals None and level 1 equals Pause_Resume; HandleInput deals
        /// with ChooseLevel before switching on these codes for that reason.
        /// </summary>
        enum ActionCode { None, Pause_Resume, Pause_KillMyself, Pause_RestartLevel, Pause_MainMenu, RestartLevel_No, RestartLevel_Yes, Quit_Yes, Quit_No, MainMenu_Yes, MainMenu_No, MainPlay, MainCredits, EndLevel_Next, EndLevel_MainMenu }
        
        /// <summary>
        /// One menu row: its label, whether the pointer may stop on it, whether its label pulses,
        /// and a small box whose screen center the pointer moves to.
        /// </summary>
        class Item {
            /// <summary>
            /// Shared row that can neither be selected nor pulse, with an empty name and an action
            /// code of -1, which matches no named ActionCode.
            /// </summary>
            public static readonly Item Separator = new Item((ActionCode)(-1), "", false, false);
            
            public readonly ActionCode actionCode;
            public readonly string Name;
            /// <summary>
            /// Selectable is mutable because ChooseLevel.Enable rewrites it to lock or unlock level
            /// rows each time that menu opens.
            /// </summary>
            public bool Enabled;
            public bool Selectable, PulseLabel;
            public UIBoxBoulder Box;
            
            public Item(ActionCode actionCode, string Name) : this(actionCode, Name, true, false) {}
            public Item(ActionCode actionCode, string Name, bool Selectable, bool pulseLabel) {
                this.actionCode = actionCode;
                
                this.Selectable = Selectable;
                PulseLabel = pulseLabel;
                
                // Selectable and pulsing rows get three leading spaces, so "RESUME" is stored as "
                // RESUME"; ComputeInsideSize measures this padded string and DrawAll prints it.
                this.Name = (Selectable || PulseLabel ? "   " : "") + Name;
                Enabled = true;
                // Every row gets a box of the same requested size; layout code multiplies its
                // InsideSize.X (by 3/2 for the text offset, by 5 for the margins), so changing it
                // here shifts the whole menu layout.
                Box = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(10, 10), Point.Zero, UIBoxBoulder.CenterMode.Center);
            }
            
            /// <summary>
            /// Non-selectable row with ActionCode.None; pulseLabel true makes it a title that
            /// DrawAll pulses between white and red and also gives it the three-space indent.
            /// </summary>
            public static Item NewSeparator(string Name, bool pulseLabel) {
                return new Item(Menus.ActionCode.None, Name, false, pulseLabel);
            }
        }
        
        #region Drawing settings
        /// <summary>
        /// Final X of a menu's background box once its Transition reaches 1; it slides in from
        /// -250.
        /// </summary>
        const float PosXCenter = 250f;
        /// <summary>
        /// Vertical distance between row centers, and also the height each row adds in
        /// ComputeInsideSize.
        /// </summary>
        const float GapY = 50;
        
        const float pointerScale = 0.5f;
        #endregion
        
        #region Instances
        /// <summary>
        /// Created in LoadContent; code that opens menus uses these fields, while the static loops
        /// use AllMenus.
        /// </summary>
        public static Menus Pause, ConfirmQuit, ConfirmRestartLevel, ConfirmMainMenu, MainMenu, EndLevel, EndLastLevel, ChooseLevel, Credits;
        
        /// <summary>
        /// Every instance in creation order; AcceptInput returns the first shown menu in this order
        /// and DrawAll draws menus in this order.
        /// </summary>
        static List<Menus> AllMenus;
        #endregion
        
        #region Draw (Instance level)
        readonly ID Id;
        
        List<Item> Items;
        /// <summary>
        /// Shown tells whether the menu is open; Transition runs between 0 and 1 and drives the
        /// slide position, the text fade and the FCheck test in DrawAll.
        /// </summary>
        public ObjDrawUpdateWithTransition Transition;
        UIBoxBoulder backgroundBox;
        
        /// <summary>
        /// Indexes into Items; the pointer is drawn between previousSelection and selection
        /// according to selectionChange.
        /// </summary>
        int selection, previousSelection;
        /// <summary>
        /// Animates the pointer between rows; the stick handler moves the selection only when this
        /// has reached 1, which also limits how fast a held stick scrolls.
        /// </summary>
        ObjDrawUpdateWithTransition selectionChange;
        /// <summary>
        /// Also used as the width of the start prompt box.
        /// </summary>
        const int RepositionOffset = 60;
        
        /// <summary>
        /// Ratio from 0 to 1 giving how much of title layers 2 to 4 is revealed, from the top down.
        /// </summary>
        static float TitleScreenCharacterFade = 0;
        #endregion
        
        #region Draw (Static)
        static UIBoxBoulder StartPromptBox;
        static ObjDrawUpdateWithTransition StartPrompt;
        static float FontSizeYOver2;
        static Vector2 pointerOrigin;
        
        /// <summary>
        /// Pending actions set by HandleInput and carried out by DrawAll after the fade to black;
        /// deferredLoadAndStartLevel is -1 when no load is pending.
        /// </summary>
        public static bool deferredRestartLevel, deferredMainMenu;
        public static int deferredLoadAndStartLevel;
        
        static Layer[] TitleScreen;
        
        static Animation2DPlayer titleScreenAnimTypo, titleScreenAnimTie;
        /// <summary>
        /// -1 while the typography animation is playing or not yet waited on; otherwise the frame
        /// at which it finished, used to time the replay.
        /// </summary>
        static int titleScreenAnimTypoStopFrame = -1;
        
        /// <summary>
        /// Restarted by DrawAll whenever it completes, so the title background strip keeps
        /// scrolling in a loop.
        /// </summary>
        static ObjDrawUpdateWithTransition titleScreenAnimBGChange;
        static Rectangle
            buttonA,
            titleScreenAnimBG,
            screenCredits,
            screenCreditsFooter;
        /// <summary>
        /// Half the measured size of PurchaseLabel, with X reduced to 75%, subtracted from the
        /// button center to place the label.
        /// </summary>
        static Vector2 PurchaseLabelOrigin;
        /// <summary>
        /// Locked replaces the name of a level row that is not selectable; the leading spaces set
        /// the horizontal alignment of both labels.
        /// </summary>
        static readonly string
            Locked = "        LOCKED",
            PurchaseLabel = "        UNLOCK\nFULL VERSION";
        public static UIBoxBoulder PurchaseButtonMainMenu;
        
        /// <summary>
        /// Set true only when the player chooses the next level, and reset to false by LoadContent.
        /// </summary>
        public static bool DontResetMoneyAndTools = false;
        #endregion
        
        #region Shortcut
        /// <summary>
        /// For ChooseLevel this is the level number stored in the row, not a real action.
        /// </summary>
        ActionCode SelectedAction {
            get { return Items[selection].actionCode; }
        }
        #endregion
        
        /// <summary>
        /// Order matters: Items must be set before ComputeInsideSize reads it, selectionChange must
        /// exist before SetDefaultSelection resets it, and AllMenus must already be created by
        /// LoadContent or the final Add throws.
        /// </summary>
        private Menus(ID Id, List<Item> items) {
            this.Id = Id;
            Items = items;
            
            Transition = new ObjDrawUpdateWithTransition(0.66f, false, true, false);
            
            // The background box is sized once here, so later label changes do not resize it;
            // ChooseLevel swaps in the Locked text at draw time instead.
            var insideSize = ComputeInsideSize;
            backgroundBox = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, insideSize, Point.Zero, UIBoxBoulder.CenterMode.Center);
            
            selectionChange = new ObjDrawUpdateWithTransition(0.2f, true, true, false);
            SetDefaultSelection();
            
            AllMenus.Add(this);
        }
        
        /// <summary>
        /// Height is one GapY per row; width is the widest padded label, plus 1.5 box widths for
        /// selectable rows, plus 5 box widths of margin. With a 10-wide box, a selectable label
        /// measuring 100 becomes 115 and the final width is 165; five rows give a height of 250.
        /// </summary>
        Point ComputeInsideSize {
            get {
                Point insideSize = new Point(0, (int)(Items.Count * GapY));
                
                float labelWidth;
                foreach (Item i in Items) {
                    labelWidth = MaximinusGame.Draw2D.Font.MeasureString(i.Name).X;
                    if (i.Selectable) {
                        labelWidth += i.Box.InsideSize.X * 3 / 2;
                    }
                    if (labelWidth > insideSize.X) {
                        insideSize.X = (int)labelWidth;
                    }
                }
                
                // Guards Items[0] for an empty list; the first row's box stands in for all rows
                // because every Item builds its box with the same size.
                if (Items.Count > 0) {
                    insideSize.X += Items[0].Box.InsideSize.X * 5;
                }
                
                return insideSize;
            }
        }
        
        /// <summary>
        /// Opens the menu, applies per-menu side effects and moves the pointer to the first
        /// selectable row.
        /// </summary>
        public void Enable() {
            Transition.Shown = true;
            
            // Opening a confirmation clears a restart left pending by an earlier choice.
            if (Id == ID.ConfirmRestartLevel) {
                deferredRestartLevel = false;
            }
            else if (Id == ID.Main) {
                // Returning to the main menu clears any pending level load.
                deferredLoadAndStartLevel = -1;
            }
            else if (Id == ID.Pause) {
                // Opening pause plays the menu sound and clears a pending return to the main menu.
                Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                deferredMainMenu = false;
            }
            else if (Id == ID.ChooseLevel) {
                // Rows are stored highest level first after the title, so Items[i + 1] holds level
                // NbLevels-1-i. With 5 levels and 2 unlocked, levels 0 to 2 (rows 5, 4, 3) become
                // selectable and levels 3 and 4 stay locked.
                for (int i=0; i<Level.NbLevels; i++) {
                    ChooseLevel.Items[i + 1].Selectable = Level.NbLevels - 1 - i <= Progression.NumberOfUnlockedLevels;
                }
            }
            
            // Runs after the Selectable update so the pointer lands on the top selectable row,
            // which for ChooseLevel is the highest unlocked level.
            SetDefaultSelection();
        }
        
        /// <summary>
        /// Scans forward from row 0 to the first selectable row. Credits returns early because it
        /// has no selectable row; any other menu must have one, or the scan runs past the end of
        /// Items and throws.
        /// </summary>
        void SetDefaultSelection() {
            selection = 0;
            if (Id == Menus.ID.Credits) {
                return;
            }
            for (; !Items[selection].Selectable; selection++) {
            }
            previousSelection = selection;
            // Resets the pointer animation so it appears on the default row instead of sliding
            // from the last row used.
            selectionChange.ForceResetWithoutTransition(true);
        }
        
        #region Public static methods
        
        /// <summary>
        /// Load all the instances.
        /// </summary>
        public static void LoadContent() {
            // Must come before any constructor call below, since each constructor adds itself to
            // this list.
            AllMenus = new List<Menus>();
            
            // Rotation center of the pointer sprite; Shop.Instance must already be loaded.
            pointerOrigin = new Vector2(Shop.Instance.selectionTex.Layers[0].Tex.Width / 2,
                                        Shop.Instance.selectionTex.Layers[0].Tex.Height / 2);
            // Half the font's line height, subtracted from a row's Y so its text is centered
            // vertically; the string is only used for measuring.
            FontSizeYOver2 = MaximinusGame.Draw2D.Font.MeasureString("ASDKJIOSFJD").Y / 2f;
            
            // loading graphics of the title screen
            TitleScreen = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.Sprites + "Title" + (Main.V2Zombies ? "V2" : "") + "Screen").Layers;
            
            // loading animations of the title screen
            titleScreenAnimTypo.PlayAnimation(new Animation2D(
                MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.Sprites + "TitleScreenAnimTypography").Layers,
                0.0333f, false
            ));
            // The tie animation loops on its own, while the typography animation plays once and
            // DrawAll replays it after a pause.
            titleScreenAnimTie.PlayAnimation(new Animation2D(
                MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.Sprites + "TitleScreenAnimTie").Layers,
                0.08325f,
                true
            ));
            
            titleScreenAnimBG = Textures.Sheet.SourceRectangle("TitleScreenAnimBG");
            
            // Scrolls the title background strip; DrawAll restarts it each time it completes.
            titleScreenAnimBGChange = new ObjDrawUpdateWithTransition(11.888101f, false, true, false);
            titleScreenAnimBGChange.Shown = true;
            
            screenCredits = Textures.Sheet.SourceRectangle("ScreenCredits");
            screenCreditsFooter = Textures.Sheet.SourceRectangle("ScreenCreditsFooter");
            
            // Start prompt box, shown by DrawAll while no controller has been claimed.
            StartPromptBox = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(RepositionOffset, 50), new Point(270, 600), UIBoxBoulder.CenterMode.Center);
            StartPromptBox.Shown = true;
            
            StartPrompt = new ObjDrawUpdateWithTransition(0.5f, false, true, false);
            
            buttonA = Textures.Sheet.SourceRectangle("buttonA");
            
            // Clears every pending action so a fresh load does not act on stale flags.
            deferredMainMenu = false;
            deferredRestartLevel = false;
            deferredLoadAndStartLevel = -1;
            
            
            // Yes and No share one padding so both confirmation rows line up.
            const string yes = "               YES", no = "               NO";
            
            // pause menu
            Pause = new Menus(ID.Pause, new List<Item> {
                Item.NewSeparator("      PAUSED", true),
                new Item(ActionCode.Pause_Resume, "RESUME"),
                new Item(ActionCode.Pause_KillMyself, "SUICIDE"),
                new Item(ActionCode.Pause_RestartLevel, "RESTART LEVEL"),
                new Item(ActionCode.Pause_MainMenu, "MAIN MENU")
            });
            
            #region Confirm menus
            // confirm restart level menu
            ConfirmRestartLevel = new Menus(ID.ConfirmRestartLevel, new List<Item> {
                Item.NewSeparator("RESTART LEVEL ?", true),
                new Item(ActionCode.RestartLevel_Yes, yes),
                new Item(ActionCode.RestartLevel_No, no),
            });
            
            // quit menu
            ConfirmQuit = new Menus(ID.ConfirmQuit, new List<Item> {
                Item.NewSeparator("REALLY QUIT ?", true),
                new Item(ActionCode.Quit_Yes, yes),
                new Item(ActionCode.Quit_No, no)
            });
            
            // confirm main menu
            ConfirmMainMenu = new Menus(ID.ConfirmRestartLevel, new List<Item> {
                Item.NewSeparator("      MAIN MENU ?", true),
                new Item(ActionCode.MainMenu_Yes, yes),
                new Item(ActionCode.MainMenu_No, no)
            });
            #endregion
            
            #region Main menu
            // main menu screen
            MainMenu = new Menus(ID.Main, new List<Item> {
                new Item(ActionCode.MainPlay, "PLAY"),
                new Item(ActionCode.MainCredits, "CREDITS"),
            });
            #endregion
            
            #region Choose level
            // Row 0 is the title; level rows follow from the highest level down, which is why
            // Enable offsets its index by one.
            List<Item> chooseLevelItems = new List<Item> {Item.NewSeparator("LEVEL CHOICE", true)};
            for (int row=0; row<Level.NbLevels; row++) {
                // Row 0 holds the last level, row NbLevels-1 holds level 0; MainPlay relies on the
                // last row being level 0.
                int levelNumber = Level.NbLevels - 1 - row;
                int displayNumber = Level.DisplayNumber(levelNumber);
                
                // The level number becomes the row's action code; a display number of 0 gets three
                // extra spaces before it.
                chooseLevelItems.Add(new Item((ActionCode)levelNumber,
                                              "     LEVEL " + (displayNumber == 0 ? "   " : "") + displayNumber,
                                              true, false));
            }
            ChooseLevel = new Menus(Menus.ID.ChooseLevel, chooseLevelItems);
            #endregion
            
            #region Credits
            // A wide blank row repeated seven times to give the credits box its size, with the
            // credits picture drawn over it. The same Item object is added seven times, so its box
            // offset ends up at the last row each frame.
            Item tearSeparator = Item.NewSeparator("                                                                ", false);
            Credits = new Menus(ID.Credits, new List<Item> {
                Item.NewSeparator("                CREDITS", true),
                tearSeparator, tearSeparator, tearSeparator, tearSeparator, tearSeparator, tearSeparator, tearSeparator
            });
            #endregion
            
            #region End level menus
            EndLevel = new Menus(ID.EndLevel, new List<Item> {
                Item.NewSeparator("CONGRATULATIONS  ", true),
                new Item(ActionCode.EndLevel_Next, "       NEXT LEVEL", true, false),
                new Item(ActionCode.EndLevel_MainMenu, "       MAIN MENU", true, false)
            });
            
            EndLastLevel = new Menus(ID.EndLastLevel, new List<Item> {
                Item.NewSeparator("CONGRATULATIONS  ", true),
                Item.NewSeparator("      YOU REACHED THE", false),
                Item.NewSeparator("      EXIT OF THE MINE", false),
                Item.NewSeparator("... TO BE CONTINUED ...", false),
                new Item(ActionCode.EndLevel_MainMenu, "       MAIN MENU", true, false)
            });
            #endregion
            
            // Purchase button for the trial version; DrawAll shows it with the main menu or the
            // shop.
            PurchaseButtonMainMenu = new UIBoxBoulder(UIBoxBoulder.ID.Transparent1, new Point(280, 50), new Point(252, 619), new Point(-252, 619), true, false, 0.66f);
            // Half the label size, with X cut to 75% so the label sits left of exact center.
            PurchaseLabelOrigin = MaximinusGame.Draw2D.Font.MeasureString(PurchaseLabel) / 2f;
            PurchaseLabelOrigin.X *= 0.75f;
            PurchaseButtonMainMenu.SetTexture(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("buttonY"));
            PurchaseButtonMainMenu.TextureListHorizontal.Add(Rectangle.Empty);
            PurchaseButtonMainMenu.TextureListHorizontal.Add(Rectangle.Empty);
            PurchaseButtonMainMenu.TextureListHorizontal.Add(Rectangle.Empty);
            
            // A reload starts with money and tools reset by default.
            DontResetMoneyAndTools = false;
        }
        
        /// <summary>
        /// Returns true if one menu is shown and so accepts commands.
        /// </summary>
        public static bool AcceptInput(out Menus menuInput) {
            // When several menus are shown, the one created first takes input; with none shown the
            // result is false and menuInput is null.
            foreach (Menus i in AllMenus) {
                if (i.Transition.Shown) {
                    menuInput = i;
                    return true;
                }
            }
            menuInput = null;
            return false;
        }
        
        /// <summary>
        /// Is gameplay (character, etc) updated ?
        /// </summary>
        public static bool UpdateGameplay {
            get {
                // A pending deferred action freezes gameplay during the fade, even after every
                // menu has closed.
                if (deferredRestartLevel || deferredMainMenu || deferredLoadAndStartLevel != -1) {
                    return false;
                }
                
                foreach (Menus i in AllMenus) {
                    if (i.Transition.Shown) {
                        return false;
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// Writes the level label into LevelNameStringBuilder, starts the fade, closes the given
        /// menu and records the level; DrawAll performs the load later. -2 is shown as level 0; a
        /// negative display number such as -3 gives "3", then "-3", then "LEVEL   -3".
        /// </summary>
        public static void DeferredLoadAndStartLevel(int newLevelNumber, Menus menuInput) {
            int levelDisplayNumber = newLevelNumber == -2 ? 0 : Level.DisplayNumber(newLevelNumber);
            Utils.IntToString_NoAlloc(Math.Abs(levelDisplayNumber), LevelNameStringBuilder);
            if (levelDisplayNumber < 0) {
                LevelNameStringBuilder.Insert(0, LevelNameMiddle);
            }
            LevelNameStringBuilder.Insert(0, LevelNamePre);
            
            Main.fadeToBlackChange.Shown = true;
            menuInput.Transition.Shown = false;
            
            // Any value other than -1 also makes UpdateGameplay return false until DrawAll clears
            // it.
            deferredLoadAndStartLevel = newLevelNumber;
        }
        
        /// <summary>
        /// Button dispatch for the given menu. B closes most menus with a sound, and several other
        /// cases reuse it by calling this method again with B.
        /// </summary>
        public static void HandleInput(Menus menuInput, Buttons b) {
            switch (b) {
            // Back acts like B on most menus; on the main menu it opens the quit confirmation
            // instead.
            case Buttons.Back:
                switch (menuInput.Id) {
                case ID.Pause:
                case ID.ConfirmRestartLevel:
                case ID.ConfirmMainMenu:
                case ID.ChooseLevel:
                case ID.Credits:
                    HandleInput(menuInput, Buttons.B);
                    break;
                
                case ID.Main: // On quitte l'accueil
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    // Hides the main menu first so the confirmation becomes the first shown menu
                    // that AcceptInput returns.
                    MainMenu.Transition.Shown = false;
                    ConfirmQuit.Enable();
                    break;
                }
                break;
                
            // Start only closes the pause menu.
            case Buttons.Start:
                switch (menuInput.Id) {
                case ID.Pause:
                    HandleInput(menuInput, Buttons.B);
                    break;
                }
                break;
                
            case Buttons.A:
                // Checked before the action switch because level numbers cast to ActionCode would
                // otherwise match other cases.
                if (menuInput.Id == ID.ChooseLevel) {
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    int numLevel = (int)menuInput.SelectedAction;
                    // With nothing unlocked, choosing level 0 passes -2 instead, which
                    // DeferredLoadAndStartLevel shows as level 0 and DrawAll hands on to
                    // Level.LoadData.
                    if (numLevel == 0 && Progression.NumberOfUnlockedLevels == 0) {
                        numLevel = -2;
                    }
                    DeferredLoadAndStartLevel(numLevel, ChooseLevel);
                    break;
                }
                // Any A press on the credits closes them.
                if (menuInput.Id == ID.Credits) {
                    HandleInput(menuInput, Buttons.B);
                    break;
                }
                
                switch (menuInput.SelectedAction) {
                // Resume closes pause through the B path, which also plays the sound.
                case ActionCode.Pause_Resume:
                    HandleInput(Pause, Buttons.B);
                    break;
                    
                case ActionCode.Pause_KillMyself:
                    Statics.mainChar.KillBloodExplosion();
                    HandleInput(Pause, Buttons.B);
                    break;
                    
                // Pause is closed before the confirmation opens so only one menu is shown at a
                // time.
                case ActionCode.Pause_RestartLevel:
                    HandleInput(Pause, Buttons.B);
                    ConfirmRestartLevel.Enable();
                    break;
                    
                case ActionCode.Pause_MainMenu:
                    HandleInput(Pause, Buttons.B);
                    ConfirmMainMenu.Enable();
                    break;
                    
                // Closes the confirmation and starts the fade; DrawAll's Pause check finishes the
                // return once the pause menu is fully hidden and the screen is black.
                case ActionCode.MainMenu_Yes:
                    HandleInput(ConfirmMainMenu, Buttons.B);
                    Main.fadeToBlackChange.Shown = true;
                    deferredMainMenu = true;
                    break;
                    
                case ActionCode.MainMenu_No:
                    HandleInput(ConfirmMainMenu, Buttons.B);
                    break;
                    
                // Restart is carried out by DrawAll once the fade reaches black, by building a new
                // Level.
                case ActionCode.RestartLevel_Yes:
                    HandleInput(ConfirmRestartLevel, Buttons.B);
                    Main.fadeToBlackChange.Shown = true;
                    deferredRestartLevel = true;
                    break;
                    
                case ActionCode.RestartLevel_No:
                    HandleInput(ConfirmRestartLevel, Buttons.B);
                    break;
                    
                // Exits at once, without the deferred fade.
                case ActionCode.Quit_Yes:
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    MaximinusGame.Instance.Exit();
                    break;
                case ActionCode.Quit_No:
                    HandleInput(ConfirmQuit, Buttons.B);
                    break;
                
                // With unlocked levels the level list opens; otherwise the list is skipped by
                // selecting its last row (level 0) and simulating A on ChooseLevel, which then
                // passes -2 since nothing is unlocked.
                case ActionCode.MainPlay:
                    MainMenu.Transition.Shown = false;
                    if (Progression.NumberOfUnlockedLevels > 0) {
                        Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                        ChooseLevel.Enable();
                    }
                    else {
                        ChooseLevel.selection = ChooseLevel.Items.Count - 1;
                        HandleInput(ChooseLevel, Buttons.A);
                    }
                    break;
                case ActionCode.MainCredits:
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    MainMenu.Transition.Shown = false;
                    Credits.Enable();
                    break;
                    
                // Wraps to the first level after the last: with 5 levels, level 4 leads to (4 + 1)
                // % 5 = 0.
                case ActionCode.EndLevel_Next:
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    DontResetMoneyAndTools = true;
                    DeferredLoadAndStartLevel((Level.Instance.LevelNumber + 1) % Level.NbLevels, EndLevel);
                    break;
                // Closes whichever end screen is open; the deferred return is completed by
                // DrawAll's Pause check, which needs the pause menu closed.
                case ActionCode.EndLevel_MainMenu:
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    menuInput.Transition.Shown = false;
                    Main.fadeToBlackChange.Shown = true;
                    deferredMainMenu = true;
                    break;
                }
                break;
                
            // Main, EndLevel and EndLastLevel are not in this list, so B leaves them open.
            case Buttons.B:
                switch (menuInput.Id) {
                case ID.Pause:
                case ID.ConfirmRestartLevel:
                case ID.ConfirmQuit:
                case ID.ConfirmMainMenu:
                case ID.ChooseLevel:
                case ID.Credits:
                    Boulder.AudioBoulder.PlaySFX(Boulder.AudioBoulder.SFXID.Menu, Statics.mainChar);
                    menuInput.Transition.Shown = false;
                    break;
                }
                break;
                
            default:
                break;
            }
        }
        
        /// <summary>
        /// Used only for arrows
        /// </summary>
        public static void HandleInput(Menus menuInput, Vector2 stickDir) {
            // Credits has no selectable row, so the loop below would never end.
            if (menuInput.Id == ID.Credits) {
                return;
            }
            
            // Ignores stick tilts below 0.8 and waits for the previous pointer move to finish
            // before moving again.
            if (Math.Abs(stickDir.Y) >= 0.8f && menuInput.selectionChange.Transition == 1f) {
                // Restarts the pointer animation from the current row toward the new one.
                menuInput.previousSelection = menuInput.selection;
                menuInput.selectionChange.ForceResetWithoutTransition(false);
                menuInput.selectionChange.Shown = true;
                
                // Positive Y moves up (toward index 0), wrapping at both ends and skipping rows
                // that cannot be selected. On the pause menu, moving up from RESUME (row 1)
                // reaches the title at 0, skips it, wraps to 4 and stops on MAIN MENU. At least
                // one row must be selectable or this loop never ends.
                do {
                    menuInput.selection -= Math.Sign(stickDir.Y);
                    if (menuInput.selection < 0)
                        menuInput.selection += menuInput.Items.Count;
                    else if (menuInput.selection == menuInput.Items.Count)
                        menuInput.selection = 0;
                }
                while (!menuInput.Items[menuInput.selection].Selectable);
            }
        }
        
        /// <summary>
        ///  Draws all the menus (located in Menus.AllMenu), more precisely their options's labels.
        /// </summary>
        public static void DrawAll() {
            // The title screen is drawn while no controller has been claimed or no level exists.
            if (Statics.input.PadIndexFound == false || Level.Instance == null) {
                bool splashScreenFinished = MaximinusGame.SplashScreenFinished(4f, 1f);
                
                // Becomes true once layer 2 shows more than 182 source pixels; the tie animation
                // and zombie label wait for it.
                bool ensureTitleIsComplete = true;
                
                // The strip's X falls by 600 as titleScreenAnimBGChange goes from 0 to 1, starting
                // at 927 plus four strip widths, so the strip scrolls left across the title.
                Rectangle titleScreenAnimBG_Transformed = new Rectangle(927 - (int)(600 * titleScreenAnimBGChange.Transition) + titleScreenAnimBG.Width * 4, 177, 138, 114);
                
                for (int i=0; i<TitleScreen.Length; i++) {
                    // Default source rectangle is the full size of layer 0.
                    Rectangle characterRect = new Rectangle(0, 0, TitleScreen[0].Tex.Width, TitleScreen[0].Tex.Height);
                    Color tint = Color.White;
                    
                    // Layers 2 to 4 are cropped to the fade ratio so they reveal from the top
                    // down; the ratio advances only on layer 2, so it steps once per frame.
                    if (i == 2 || i == 3 || i == 4) {
                        if (i == 2 && MaximinusGame.ContentLoadFinished && TitleScreenCharacterFade != 1f && MaximinusGame.SplashScreenFinished(4f, 0f)) {
                            TitleScreenCharacterFade = Utils.incrementRatio(TitleScreenCharacterFade, 120);
                        }
                        characterRect = new Rectangle(0, 0, TitleScreen[i].Tex.Width, (int)(TitleScreen[i].Tex.Height * TitleScreenCharacterFade));
                        ensureTitleIsComplete = characterRect.Height > 182;
                    }
                    else {
                        if (i == 1) {
                            // Layer 1 is darkened to 150/255 gray while the strip's center is at x
                            // 999 and returns to white as it moves 90 pixels away, squared for
                            // easing; at 45 pixels away it is a quarter of the way to white.
                            tint = Utils.LerpColor(new Color(Vector3.One * 150 / 255), Color.White, (float)Math.Pow(Utils.clampRatio(Math.Abs(titleScreenAnimBG_Transformed.Center.X - 999) / 90f),2));
                        }
                    }
                    
                    // Layers 0 to 3 are shifted 60 pixels right; every layer is drawn at scale 3.
                    MaximinusGame.Draw2D.SpriteBatch.Draw(
                        TitleScreen[i].Tex,
                        i <= 3 ? new Vector2(60,0) : Vector2.Zero,
                        characterRect,
                        tint,
                        0,
                        Vector2.Zero,
                        3f,
                        SpriteEffects.None,
                        0f);
                    
                    // BG animation of TIED
                    if (i == 0) {
                        // Drawn right after layer 0 so the strip sits above the back layer and
                        // below the rest.
                        MaximinusGame.Draw2D.SpriteBatch.Draw(
                            Textures.Sheet.Texture,
                            titleScreenAnimBG_Transformed,
                            titleScreenAnimBG,
                            Color.White
                        );
                    }
                    
                    if (i == 2) {
                        if (ensureTitleIsComplete) {
                            // Tie position in unscaled title coordinates, scaled by 3 and shifted
                            // by the same 60 pixels as the layers.
                            titleScreenAnimTie.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, new Vector2(193,179) * 3 + Vector2.UnitX*60,
                                                    null, 1f, 0f, SpriteEffects.None, 0f, Color.White, 3f);
                        }
                        
                        if (Main.V2Zombies && ensureTitleIsComplete) {
                            // Created on the first frame the label appears, so its pulse starts
                            // from that moment.
                            if (titleScreenZombieLabelTimer == null) {
                                titleScreenZombieLabelTimer = new Maximinus.Timer(MaximinusGame.gameTime, 1f);
                            }
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sprites.TitleLabelZombie, Vector2.Zero, Color.White * Utils.PulsingRatio(titleScreenZombieLabelTimer, 4.5f));
                        }
                    }
                }
                
                // The prompt slides in from the left: Offset is minus the box center X times (1 -
                // Transition), which is 0 once fully shown.
                StartPrompt.Shown = splashScreenFinished && !Statics.input.PadIndexFound;
                if (StartPrompt.Transition > 0) {
                    StartPromptBox.Offset = Vector2.UnitX * StartPromptBox.screenCenterPos.X * (1f - StartPrompt.Transition) * -1f;
                    StartPromptBox.Draw(MaximinusGame.gameTime);
                    MaximinusGame.Draw2D.SpriteBatch.Draw(
                        Textures.Sheet.Texture,
                        StartPromptBox.screenCenterPos + StartPromptBox.Offset,
                        buttonA,
                        Utils.LerpColor(Color.White, Color.Gray, MaximinusGame.PulsingRatioSmooth(MaximinusGame.gameTime, 1.5f)) * StartPromptBox.Transition,
                        0f,
                        new Vector2(buttonA.Width / 2, buttonA.Height / 2),
                        1f, SpriteEffects.None, 0
                    );
                }
                
                if (splashScreenFinished) {
                    // Restarts the background scroll each time it completes.
                    if (titleScreenAnimBGChange.Transition == 1f) {
                        titleScreenAnimBGChange.ForceResetWithoutTransition(false);
                        titleScreenAnimBGChange.Shown = true;
                    }
                    
                    // After the typography animation finishes it is hidden for 240 frames, then
                    // replayed.
                    if (titleScreenAnimTypo.IsFinished) {
                        if (titleScreenAnimTypoStopFrame == -1) {
                            titleScreenAnimTypoStopFrame = MaximinusGame.CurrentFrame;
                        }
                        else if (MaximinusGame.CurrentFrame - titleScreenAnimTypoStopFrame > 240) {
                            titleScreenAnimTypoStopFrame = -1;
                            titleScreenAnimTypo.ReplayAnimation(titleScreenAnimTypo.Animation);
                        }
                    }
                    else {
                        titleScreenAnimTypo.Draw(MaximinusGame.gameTime, MaximinusGame.Draw2D.SpriteBatch, new Vector2(titleScreenAnimTypo.Animation.Layers[0].Tex.Width / 2, titleScreenAnimTypo.Animation.Layers[0].Tex.Height / 2) * 3,
                                                 null, 1f, 0f, SpriteEffects.None, 0f, Color.White, 3f);
                    }
                }
            }
            
            // The FCheck block acts on pending actions only once this menu is fully hidden and the
            // fade to black has completed.
            foreach (Menus menu in AllMenus) {
                #region FCheck
                if (menu.Transition.Shown == false && menu.Transition.Transition <= 0 && Main.fadeToBlackChange.Transition == 1f) {
                    if (menu.Id == ID.ConfirmRestartLevel && deferredRestartLevel) {
                        deferredRestartLevel = false;
                        new Level();
                    }
                    else if (menu.Id == ID.Main && deferredLoadAndStartLevel != -1 && Main.loadBarChange.Transition == 1f) {
                        Level.LoadData(deferredLoadAndStartLevel);
                        deferredLoadAndStartLevel = -1;
                        new Level();
                    }
                    else if (menu.Id == ID.Pause && deferredMainMenu) {
                        Level.Instance.Loaded = false;
                        foreach (object i in Level.UpdateThread.Locks_LevelInstance) {
                            Monitor.Enter(i);
                        }
                        deferredMainMenu = false;
                        Level.Instance = null;
                        foreach (object i in Level.UpdateThread.Locks_LevelInstance) {
                            Monitor.Exit(i);
                        }
                        // Opens the main menu and starts fading back in from black.
                        MainMenu.Enable();
                        Main.fadeToBlackChange.Shown = false;
                    }
                }
                #endregion
                
                // Draws menus that are at least partly on screen, including ones sliding out.
                if (menu.Transition.Transition > 0) {
                    // The box slides from -250 to PosXCenter; at Transition 0.5 it sits at X 0.
                    float posX = MathHelper.Lerp(-250, PosXCenter, menu.Transition.Transition);
                    menu.backgroundBox.Offset = new Vector2(posX, MaximinusGame.Draw2D.ScreenSize.Y / 2f);
                    
                    if (menu.Id == ID.Main) {
                        menu.backgroundBox.Offset.Y += 100;
                    }
                    else if (menu.Id == ID.ChooseLevel) {
                        menu.backgroundBox.Offset.Y += 120;
                        if (Main.V2Zombies) {
                            if (Level.NbLevels <= 5)
                                menu.backgroundBox.Offset.Y += GapY;
                            else
                                menu.backgroundBox.Offset.Y -= 10;
                        }
                    }
                    else if (menu.Id == ID.Credits) {
                        menu.backgroundBox.Offset.Y += 120;
                        menu.backgroundBox.Offset.X -= 40;
                        menu.backgroundBox.Offset.X += 40;
                    }
                    else if (menu.Id == ID.ConfirmQuit && Level.Instance == null) {
                        menu.backgroundBox.Offset.Y += 120;
                    }
                    
                    // Lets the background box play its own hide transition while the menu slides
                    // out.
                    menu.backgroundBox.Shown = menu.Transition.Shown;
                    menu.backgroundBox.Draw(MaximinusGame.gameTime);
                    
                    {   // Items
                        // Obtention de l'ordonnée du premier Item
                        float elemPosY = menu.backgroundBox.Offset.Y - GapY * (menu.Items.Count * 0.5f - 0.5f);
                        
                        foreach (Item item in menu.Items) {
                            // Boxes of rows that cannot be selected stay hidden.
                            item.Box.Shown = item.Selectable && menu.Transition.Shown;
                            // The box sits 2.5 box widths inside the background's left edge.
                            item.Box.Offset = new Vector2(
                                menu.backgroundBox.Offset.X - menu.backgroundBox.InsideSize.X / 2 + item.Box.InsideSize.X * 5 / 2,
                                elemPosY
                            );
                            item.Box.Draw(MaximinusGame.gameTime);
                            
                            // Level rows that are locked show Locked in gray instead of their
                            // name.
                            bool isLevelRow = menu.Id == Menus.ID.ChooseLevel && !item.PulseLabel;
                            // Text starts 1.5 box widths right of the box, except for plain
                            // separators, which start at the box itself; pulsing titles swing
                            // between white and red, and every color fades with the menu's
                            // Transition.
                            MaximinusGame.Draw2D.DrawStringWithSelectEffect(
                                isLevelRow && !item.Selectable ? Locked : item.Name,
                                new Vector2(item.Box.Offset.X + item.Box.InsideSize.X * 3 / 2 * ((!item.Selectable && !isLevelRow) ? 0 : 1),
                                            elemPosY - FontSizeYOver2),
                                Color.Black * menu.Transition.Transition,
                                item.PulseLabel ? Utils.LerpColor(Color.White, Color.Red, 1 - MaximinusGame.PulsingRatioSmooth(MaximinusGame.gameTime, 1)) * menu.Transition.Transition : (isLevelRow && !item.Selectable ? new Color(116,116,116) : Color.White) * menu.Transition.Transition,
                                1f, 1f);
                            // Advances to the next row's center.
                            elemPosY += GapY;
                        }
                    }
                    
                    // Pointer
                    if (menu.Id != Menus.ID.Credits && menu.Items[menu.selection].Box.ActualCenterPos != Vector2.Zero) {
                        MaximinusGame.Draw2D.SpriteBatch.Draw(Shop.Instance.selectionTex.Layers[MaximinusGame.CurrentFrame % Shop.Instance.selectionTex.Layers.Length].Tex,
                                                Utils.LerpVector2(menu.Items[menu.previousSelection].Box.ActualCenterPos, menu.Items[menu.selection].Box.ActualCenterPos, menu.selectionChange.Transition), null, Color.White, 0f, pointerOrigin, pointerScale, SpriteEffects.None, 0f);
                    }
                    
                    if (menu.Id == Menus.ID.Credits) {
                        // Background
                        {
                            // Drawn twice, first in black offset by (-2, -2) as a shadow, then in
                            // white.
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, menu.backgroundBox.ActualCenterPos + new Vector2(-2, -2),
                                                    screenCredits,
                                                    Color.Black * menu.Transition.Transition,
                                                    0f,
                                                    new Vector2(screenCredits.Width / 2, screenCredits.Height / 2),
                                                    1f,
                                                    SpriteEffects.None,
                                                    0f);
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, menu.backgroundBox.ActualCenterPos,
                                                    screenCredits,
                                                    Color.White * menu.Transition.Transition,
                                                    0f,
                                                    new Vector2(screenCredits.Width / 2, screenCredits.Height / 2),
                                                    1f,
                                                    SpriteEffects.None,
                                                    0f);
                        }
                        
                        // Credits footer
                        {
                            // The footer is centered on the background box's bottom edge, raised
                            // by a quarter of the footer's source height.
                            Vector2 posFooter = menu.backgroundBox.ActualCenterPos + Vector2.UnitY * menu.backgroundBox.InsideSize.Y / 2f - Vector2.UnitY * screenCreditsFooter.Height / 4f;
                            // Steepens the pulse around 0.5 and clamps it, so the ratio sits at 0
                            // or 1 most of the time: 0.6 gives 1 and 0.55 gives 0.75. It picks
                            // which half of the footer source is shown, flipping between two
                            // frames.
                            float animRatio = MaximinusGame.PulsingRatioSmooth(MaximinusGame.gameTime, 10);
                            animRatio -= 0.5f;
                            animRatio *= 5f;
                            animRatio += 0.5f;
                            animRatio = Utils.clampRatio(animRatio);
                            Rectangle sourceRect = new Rectangle(screenCreditsFooter.X, screenCreditsFooter.Y + (int)(screenCreditsFooter.Height / 2f * animRatio),
                                                                 screenCreditsFooter.Width, screenCreditsFooter.Height / 2);
                        
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, posFooter + new Vector2(-2, -2),
                                                    sourceRect,
                                                    Color.Black * menu.Transition.Transition,
                                                    0f,
                                                    new Vector2(screenCreditsFooter.Width / 2, screenCreditsFooter.Height / 4),
                                                    1f,
                                                    SpriteEffects.None,
                                                    0f);
                            MaximinusGame.Draw2D.SpriteBatch.Draw(Textures.Sheet.Texture, posFooter,
                                                    sourceRect,
                                                    Color.White * menu.Transition.Transition,
                                                    0f,
                                                    new Vector2(screenCreditsFooter.Width / 2, screenCreditsFooter.Height / 4),
                                                    1f,
                                                    SpriteEffects.None,
                                                    0f);
                        }
                    }
                }
            }
            
            // Shown only once a controller is claimed and the trial allows a purchase; it follows
            // the main menu or the shop.
            if (Statics.input.PadIndexFound && Trial.IsTrialAndCanPurchase(Statics.input.PlayerIndex)) {
                PurchaseButtonMainMenu.Shown = MainMenu.Transition.Shown || Shop.Instance.Shown;
                if (PurchaseButtonMainMenu.Transition > 0) {
                    // While the shop is on screen, the button moves by (389, -409).
                    PurchaseButtonMainMenu.Offset = Shop.Instance.Transition > 0 ? new Vector2(389, -409) : Vector2.Zero;
                    PurchaseButtonMainMenu.Draw(MaximinusGame.gameTime);
                    MaximinusGame.Draw2D.DrawStringWithSelectEffect(
                        PurchaseLabel,
                        PurchaseButtonMainMenu.ActualCenterPos - PurchaseLabelOrigin,
                        Color.Black * PurchaseButtonMainMenu.Transition,
                        Color.White * PurchaseButtonMainMenu.Transition,
                        1f, 1f);
                }
            }
        }
        
        #endregion
        
        
        #region Level choice draws
        /// <summary>
        /// Label text built by DeferredLoadAndStartLevel for the level being loaded.
        /// </summary>
        public static StringBuilder LevelNameStringBuilder = new StringBuilder(10);
        static readonly string
            LevelNamePre = "LEVEL   ",
            LevelNameMiddle = "-";
        #endregion
        
        /// <summary>
        /// Stays null until the zombie title label is first drawn.
        /// </summary>
        static Maximinus.Timer titleScreenZombieLabelTimer = null;
    }
}
