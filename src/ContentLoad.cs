/*
 * Loads the game's content in one fixed sequence of stages. Each stage first writes a short label
 * into MaximinusGame.ContentLoadString and then loads assets through MaximinusGame.ContentManager
 * or calls a subsystem's LoadContent method or constructor. Textures that later stages read, such
 * as the two sprite sheets, are loaded early. Main.V2Zombies chooses between some asset names and
 * decides whether the zombie sprite set is loaded at all. MaximinusGame.ContentLoadFinished is set
 * to true only after the last stage returns.
 */
using System;
using Maximinus;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Boulder
{
    public class ContentLoad
    {
        /// <summary>
        /// Runs every stage in order on the calling thread and returns nothing; its results are
        /// kept in static fields such as Textures.Sprites and Statics.mainChar, or by the methods
        /// and constructors it calls.
        /// </summary>
        public static void Callback()
        {
            // This call comes before any stage label is written, so it runs before "Start Pos" is
            // shown.
            Maximinus.Utils.InitFirst1000NumberStrings();
            // Each label is written just before the work it names, so ContentLoadString shows the
            // label of the stage that is running.
            MaximinusGame.ContentLoadString = "Start Pos";
            StartShopPos.LoadContent();
            MaximinusGame.ContentLoadString = "Sprite sheets";
            // Both sheets come from the Statics.Paths.Sprites folder. Textures.Sheet is read again
            // at the GUI stage, where CustomDigits takes its "Digits" region.
            Textures.Sheet = MaximinusGame.ContentManager.Load<SpriteSheet>(Statics.Paths.Sprites + "spriteSheetMain");
            Textures.Sheet2 = MaximinusGame.ContentManager.Load<SpriteSheet>(Statics.Paths.Sprites + "sheet2");
            MaximinusGame.ContentLoadString = "UIBox";
            UIBoxBoulder.LoadContent();
            MaximinusGame.ContentLoadString = "Tools";
            Tool.LoadContent();
            MaximinusGame.ContentLoadString = "Shop";
            // The new Shop is not assigned to anything here; the call is made only for what its
            // constructor does.
            new Shop();
            MaximinusGame.ContentLoadString = "Animations";
            Textures.Sprites.MainActivatePickAxle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainActivatePickAxle");
            // When Main.V2Zombies is true the name is "introV2MinerActivatePickAxle", otherwise
            // "introMinerActivatePickAxle". The idle animation below follows the same rule, but
            // the crush animation always uses the name without "V2".
            Textures.Sprites.IntroMinerActivatePickAxle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "intro" + (Main.V2Zombies ? "V2" : "") + "MinerActivatePickAxle");
            Textures.Sprites.MainRun = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainRun");
            Textures.Sprites.MainJump = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainJump");
            Textures.Sprites.MainIdle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainIdle");
            Textures.Sprites.IntroMinerIdle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "intro" + (Main.V2Zombies ? "V2" : "") + "MinerIdle");
            Textures.Sprites.MainCrush = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainCrush");
            Textures.Sprites.IntroMinerCrush = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "introMinerCrush");
            Textures.Sprites.MainDrowning = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainDrowning");
            Textures.Sprites.MainDrowned = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainDrowned");
            Textures.Sprites.MainBurnt = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainBurnt");
            Textures.Sprites.LegsRun = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "legs");
            Textures.Sprites.LegsIdle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "legsIdle");
            Textures.Sprites.LegsSwim = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "legsSwim");
            Textures.Sprites.BloodSide = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "bloodSide");
            Textures.Sprites.BloodSplash = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "bloodSplash");
            Textures.Sprites.WaterSplash = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "waterSplash");
            Textures.Sprites.Tie = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "tie");
            // The zombie animations and the zombie title label are loaded only in this mode;
            // otherwise this method leaves these Textures.Sprites fields unassigned.
            if (Main.V2Zombies)
            {
                Textures.Sprites.ZombieIdle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieIdle");
                Textures.Sprites.ZombieRun = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieRun");
                Textures.Sprites.ZombieLegsIdle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieLegsIdle");
                Textures.Sprites.ZombieLegsRun = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieLegsRun");
                Textures.Sprites.ZombieJump = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieJump");
                Textures.Sprites.ZombieCrush = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieCrush");
                Textures.Sprites.ZombieBurnt = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieBurnt");
                Textures.Sprites.MainZombiefication = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "mainZombiefication");
                Textures.Sprites.ZombieRedTieIdle = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieRedTieIdle");
                Textures.Sprites.ZombieRedTieRun = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieRedTieRun");
                Textures.Sprites.ZombieRedTieJump = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieRedTieJump");
                Textures.Sprites.ZombieRedTieCrush = MaximinusGame.ContentManager.Load<TextureLayered>(Statics.Paths.TexChars + "zombieRedTieCrush");
                // Unlike the animations above, this is a plain Texture2D from the Sprites folder,
                // not a TextureLayered from the character folder.
                Textures.Sprites.TitleLabelZombie = MaximinusGame.ContentManager.Load<Texture2D>(Statics.Paths.Sprites + "TitleScreenLabelZombie");
            }
            MaximinusGame.ContentLoadString = "Camera";
            // Like the Shop above, the camera and background objects are built and not stored
            // here.
            new CameraBoulder();
            MaximinusGame.ContentLoadString = "Background";
            new Background();
            MaximinusGame.ContentLoadString = "Dyn Items";
            DynamicItem.LoadContent();
            MaximinusGame.ContentLoadString = "Cell Drawer";
            CellDrawer.LoadContent();
            MaximinusGame.ContentLoadString = "Main Char";
            // The main character is built only after all the animation textures are loaded, and it
            // is kept in Statics.mainChar.
            Statics.mainChar = new Character(true, Character.Type.Player);
            MaximinusGame.ContentLoadString = "GUI";
            new GUI();
            // Depends on Textures.Sheet from the sprite-sheet stage; the digit region is looked up
            // by the name "Digits".
            CustomDigits.LoadContent(Textures.Sheet.Texture, Textures.Sheet.SourceRectangle("Digits"));
            MaximinusGame.ContentLoadString = "Map";
            new Map();
            MaximinusGame.ContentLoadString = "Threads";
            Level.LoadContent();
            MaximinusGame.ContentLoadString = "Special Items";
            SpecialItem.LoadContent();
            MaximinusGame.ContentLoadString = "Cell Mine Animation";
            new CellMineLogic();
            MaximinusGame.ContentLoadString = "Menus";
            Menus.LoadContent();
            MaximinusGame.ContentLoadString = "Save Data";
            // Save data is read after the menus, map and level stages and before audio.
            Progression.Load();
            MaximinusGame.ContentLoadString = "Audio";
            AudioBoulder.LoadContent();
            // No new label is written here, so the intro loading and the Intro.Updater
            // construction still run under the "Audio" label.
            Intro.LoadContent();
            new Intro.Updater();
            // Reached only if every earlier stage returned without throwing.
            MaximinusGame.ContentLoadFinished = true;
        }
    }
}
