// Stand-in for the maker's engine, which is not available: the console store's trial state. There is
// no store here, so the game is always unpaid; only the tests (InternalsVisibleTo) may change it.
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

[assembly: InternalsVisibleTo("Boulder.Tests")]

namespace Maximinus
{
    public static class Trial
    {
        public static bool IsTrial { get; internal set; } = true;

        public static bool IsTrialAndCanPurchase(PlayerIndex player)
        {
            return IsTrial;
        }
    }
}
