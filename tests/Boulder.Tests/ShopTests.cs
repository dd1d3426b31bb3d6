using System;
using Boulder;
using Maximinus;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    /// <summary>
    /// The shop of level 0 (L00): the player starts at (13, 50) in the start room; its door is
    /// three cells to the left, at (10, 50). In trial a new level gives 5000 $.
    /// </summary>
    [Collection("Game")]
    public class ShopTests
    {
        private readonly GameFixture game;

        public ShopTests(GameFixture game) { this.game = game; }

        private static int Money { get { return Statics.mainChar.Money; } }

        /// <summary>
        /// A fresh level 0, then a walk left into the start room's door.
        /// </summary>
        private void WalkIntoTheShopDoor()
        {
            game.StartLevel(0);
            game.Hold(Keys.Left);
            bool opened = game.FramesUntil(() => Shop.Instance.Shown, 120);
            game.Release(Keys.Left);
            Assert.True(opened, "walking into the door did not open the shop");
        }

        /// <summary>
        /// The selection is kept between visits: up and three times left bring it to the first
        /// tool, TNT, from anywhere on the two rows.
        /// </summary>
        private void SelectFirstTool()
        {
            game.Tap(Keys.Up);
            for (int i = 0; i < 3; i++) game.Tap(Keys.Left);
        }

        [Fact]
        public void WalkingIntoTheStartRoomDoorOpensTheShopAndBClosesIt()
        {
            WalkIntoTheShopDoor();
            Assert.Equal(10, game.Get(() => Statics.mainChar.PosLevel.X));
            Assert.Equal(Shop.Mode.Shop, game.Get(() => Shop.Instance.CurrentMode));
            Assert.True(game.FramesUntil(() => Shop.Instance.Transition == 1f, 60));
            Assert.False(game.Get(() => Statics.UpdateGameplay));

            game.Tap(Keys.B);
            Assert.True(game.FramesUntil(() => !Shop.Instance.Shown && Shop.Instance.Transition == 0f, 60), "B did not close the shop");
            Assert.True(game.Get(() => Statics.UpdateGameplay));
        }

        [Fact]
        public void ABuysTheSelectedToolOnceWhenAffordableAndOtherwiseBuysNothing()
        {
            WalkIntoTheShopDoor();
            SelectFirstTool();
            int tnt = Tool.Tools[(int)Tool.ID.TNT].Price, rpg = Tool.Tools[(int)Tool.ID.RPG].Price;
            Assert.Equal(5000, game.Get(() => Money));

            game.Tap(Keys.A);
            Assert.True(game.Get(() => Shop.Instance.IsBought(Tool.ID.TNT)));
            Assert.Equal(5000 - tnt, game.Get(() => Money));
            // A bought tool is not sold twice.
            game.Tap(Keys.A);
            Assert.Equal(5000 - tnt, game.Get(() => Money));

            // A stick held to the right moves the selection one slot only, to the RPG.
            game.Hold(Keys.Right);
            game.Frames(10);
            game.Release(Keys.Right);
            game.Frames(2);
            game.Do(() => Statics.mainChar.Money = rpg - 1);
            game.Tap(Keys.A);
            Assert.False(game.Get(() => Shop.Instance.IsBought(Tool.ID.RPG)));
            Assert.Equal(rpg - 1, game.Get(() => Money));

            game.Do(() => Statics.mainChar.Money = rpg);
            game.Tap(Keys.A);
            Assert.True(game.Get(() => Shop.Instance.IsBought(Tool.ID.RPG)));
            Assert.Equal(0, game.Get(() => Money));
            Assert.False(game.Get(() => Shop.Instance.IsBought(Tool.ID.Parachute)));
        }

        [Fact]
        public void ANewLevelResetsMoneyAndToolsButNextLevelKeepsThem()
        {
            WalkIntoTheShopDoor();
            SelectFirstTool();
            game.Tap(Keys.A);
            game.Tap(Keys.B);
            game.Do(() => Tool.ChangeTool(Tool.ID.TNT));
            int money = game.Get(() => Money);
            Assert.True(money < 5000);

            // NEXT LEVEL sets this flag before the next level loads.
            game.Do(() =>
            {
                Menus.DontResetMoneyAndTools = true;
                Level.LoadData(1);
                new Level();
            });
            Assert.True(game.FramesUntil(() => Level.Instance.Loaded && Level.Instance.LevelNumber == 1 && Statics.UpdateGameplay, 2000), "level 1 did not start");
            Assert.Equal(money, game.Get(() => Money));
            Assert.True(game.Get(() => Shop.Instance.IsBought(Tool.ID.TNT)));
            Assert.Equal(Tool.ID.TNT, game.Get(() => Tool.Current.Id));
            // The flag holds for that one load only.
            Assert.False(game.Get(() => Menus.DontResetMoneyAndTools));

            game.StartLevel(2);
            Assert.Equal(5000, game.Get(() => Money));
            Assert.False(game.Get(() => Shop.Instance.IsBought(Tool.ID.TNT)));
            Assert.Equal(Tool.ID.None, game.Get(() => Tool.Current.Id));
        }
    }
}
