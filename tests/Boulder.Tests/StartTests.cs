using Boulder;
using Maximinus;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Boulder.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        private readonly GameFixture game;

        public StartTests(GameFixture game) { this.game = game; }

        [Fact]
        public void ClaimingThePadOpensTheMainMenu()
        {
            game.Tap(Keys.A);
            Assert.True(game.Get(() => Statics.input.PadIndexFound));
            Assert.True(game.FramesUntil(() => Menus.MainMenu.Transition.Transition == 1f, 120));
        }
    }
}
