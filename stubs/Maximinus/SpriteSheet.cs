// Stand-in for the maker's engine, which is not available: named regions of one texture.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    public class SpriteSheet
    {
        public readonly Texture2D Texture;
        private readonly List<Rectangle> regions;
        private readonly Dictionary<string, int> indexes;

        public SpriteSheet(Texture2D texture, List<string> names, List<Rectangle> regions)
        {
            Texture = texture;
            this.regions = regions;
            indexes = new Dictionary<string, int>();
            for (int i = 0; i < names.Count; i++)
                indexes[names[i]] = i;
        }

        /// <summary>
        /// A missing name is an error of the content, so it throws with the name.
        /// </summary>
        public int GetIndex(string name)
        {
            int index;
            if (!indexes.TryGetValue(name, out index))
                throw new KeyNotFoundException("sprite sheet region not found: " + name);
            return index;
        }

        public Rectangle SourceRectangle(string name)
        {
            return regions[GetIndex(name)];
        }

        public Rectangle SourceRectangle(int index)
        {
            return regions[index];
        }
    }
}
