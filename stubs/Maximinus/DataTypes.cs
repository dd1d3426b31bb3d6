// Stand-in for the maker's engine, which is not available: layered textures (one texture per animation frame).
using Microsoft.Xna.Framework.Graphics;

namespace MaximinusDataTypes
{
    public class Layer
    {
        public Texture2D Tex;

        public Layer(Texture2D tex)
        {
            Tex = tex;
        }
    }

    public class TextureLayered
    {
        public Layer[] Layers;

        public TextureLayered(Layer[] layers)
        {
            Layers = layers;
        }
    }
}
