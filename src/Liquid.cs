/*
 * Creates liquid quarters, each using the shared liquid texture and its own colour varied from its
 * type's base colour.
 */
using BoulderDataTypes;
using Microsoft.Xna.Framework;
using Maximinus;

namespace Boulder
{
    public class Liquid : DynamicItem
    {
        public static Color BaseColor(LiquidType type)
        {
            switch(type)
            {
                case LiquidType.Water: return new Color(12, 85, 255);
                case LiquidType.Lava: return new Color(255, 0, 0);
                case LiquidType.Acid: return new Color(100, 255, 100);
                case LiquidType.Empty:
                default: return Color.Transparent;
            }
        }
        /// <summary>
        /// Utils.ColorVariationOf receives 0.15 on each of the three components; Empty yields
        /// Transparent.
        /// </summary>
        public Liquid(Cell MyParentCell, Point subIndex, LiquidType type) : base(MyParentCell, TexLiquid, type, subIndex, Utils.ColorVariationOf(BaseColor(type), Vector3.One*0.15f))
        {
        }
        
    }
}
