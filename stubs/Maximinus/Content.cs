// Stand-in for the maker's engine, which is not available: the content manager. There is no art or
// sound: every texture, layered texture and sprite-sheet region is a flat-colour rectangle and every
// sound is silence, built at load from the manifests (Content/*.manifest) that give their sizes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using MaximinusDataTypes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Maximinus
{
    /// <summary>
    /// Manifest lines, one asset each (a line starting with '#' is a comment):
    ///   texture NAME W H COLOUR | layered NAME W H FRAMES COLOUR | region SHEET NAME W H COLOUR | sound NAME SECONDS
    /// COLOUR is #RRGGBB or #RRGGBBAA. Other files are read by the readers the game registers.
    /// </summary>
    public class MaximinusContentManager : ContentManager
    {
        private const int SheetWidth = 4096;
        private const int SampleRate = 22050;

        private readonly Dictionary<string, string[]> entries = new Dictionary<string, string[]>();
        private readonly Dictionary<string, List<string[]>> sheets = new Dictionary<string, List<string[]>>();
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();
        private readonly Dictionary<Type, KeyValuePair<string, Func<Stream, object>>> readers = new Dictionary<Type, KeyValuePair<string, Func<Stream, object>>>();

        public MaximinusContentManager(IServiceProvider services, string rootDirectory) : base(services, rootDirectory)
        {
            foreach (string file in Directory.GetFiles(rootDirectory, "*.manifest"))
            {
                int lineNumber = 0;
                foreach (string raw in File.ReadAllLines(file))
                {
                    lineNumber++;
                    string line = raw.Trim();
                    if (line.Length == 0 || line.StartsWith("#")) continue;
                    string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    int expected = f[0] == "texture" ? 5 : f[0] == "layered" ? 6 : f[0] == "region" ? 6 : f[0] == "sound" ? 3 : -1;
                    if (f.Length != expected)
                        throw new InvalidDataException(file + ":" + lineNumber + ": bad manifest line: " + raw);
                    if (f[0] == "region")
                    {
                        if (!sheets.ContainsKey(f[1])) sheets[f[1]] = new List<string[]>();
                        sheets[f[1]].Add(f);
                    }
                    else
                        entries[f[1]] = f;
                }
            }
        }

        /// <summary>
        /// Files with this extension are turned into T by reader.
        /// </summary>
        public void AddReader<T>(string extension, Func<Stream, T> reader)
        {
            readers[typeof(T)] = new KeyValuePair<string, Func<Stream, object>>(extension, s => reader(s));
        }

        private GraphicsDevice Device
        {
            get { return ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        /// <summary>
        /// Each asset is built once and shared, as the content pipeline does.
        /// </summary>
        public override T Load<T>(string assetName)
        {
            string name = assetName.Replace('\\', '/');
            while (name.Contains("//")) name = name.Replace("//", "/");
            lock (loaded)
            {
                object asset;
                if (!loaded.TryGetValue(typeof(T).Name + ":" + name, out asset))
                {
                    asset = Build(typeof(T), name);
                    loaded[typeof(T).Name + ":" + name] = asset;
                }
                return (T)asset;
            }
        }

        private object Build(Type type, string name)
        {
            KeyValuePair<string, Func<Stream, object>> reader;
            if (readers.TryGetValue(type, out reader))
            {
                using (Stream stream = File.OpenRead(Path.Combine(RootDirectory, name + reader.Key)))
                    return reader.Value(stream);
            }
            if (type == typeof(SpriteSheet))
                return BuildSheet(name);
            string[] f;
            if (!entries.TryGetValue(name, out f))
                throw new ContentLoadException("no manifest entry for " + type.Name + " " + name);
            if (type == typeof(Texture2D) && f[0] == "texture")
                return Flat(Int(f[2]), Int(f[3]), ParseColor(f[4]));
            if (type == typeof(TextureLayered) && f[0] == "layered")
            {
                Layer[] layers = new Layer[Int(f[4])];
                for (int i = 0; i < layers.Length; i++)
                    layers[i] = new Layer(Flat(Int(f[2]), Int(f[3]), ParseColor(f[5])));
                return new TextureLayered(layers);
            }
            if (type == typeof(SoundEffect) && f[0] == "sound")
            {
                int samples = (int)(double.Parse(f[2], CultureInfo.InvariantCulture) * SampleRate);
                return new SoundEffect(new byte[Math.Max(2, samples * 2)], SampleRate, AudioChannels.Mono);
            }
            throw new ContentLoadException(name + " is declared as " + f[0] + ", not as " + type.Name);
        }

        /// <summary>
        /// Packs the sheet's regions in rows, left to right, into one texture.
        /// </summary>
        private SpriteSheet BuildSheet(string name)
        {
            List<string[]> lines;
            if (!sheets.TryGetValue(name, out lines))
                throw new ContentLoadException("no manifest regions for sheet " + name);
            List<string> names = new List<string>();
            List<Rectangle> rects = new List<Rectangle>();
            int x = 0, y = 0, rowHeight = 0;
            foreach (string[] f in lines)
            {
                int w = Int(f[3]), h = Int(f[4]);
                if (x + w > SheetWidth)
                {
                    x = 0;
                    y += rowHeight + 1;
                    rowHeight = 0;
                }
                names.Add(f[2]);
                rects.Add(new Rectangle(x, y, w, h));
                x += w + 1;
                rowHeight = Math.Max(rowHeight, h);
            }
            int height = Math.Max(1, y + rowHeight);
            Color[] data = new Color[SheetWidth * height];
            for (int i = 0; i < rects.Count; i++)
            {
                Color c = ParseColor(lines[i][5]);
                Rectangle r = rects[i];
                for (int row = r.Top; row < r.Bottom; row++)
                    Array.Fill(data, c, row * SheetWidth + r.Left, r.Width);
            }
            Texture2D texture = new Texture2D(Device, SheetWidth, height);
            texture.SetData(data);
            return new SpriteSheet(texture, names, rects);
        }

        private Texture2D Flat(int w, int h, Color color)
        {
            Texture2D texture = new Texture2D(Device, w, h);
            Color[] data = new Color[w * h];
            Array.Fill(data, color);
            texture.SetData(data);
            return texture;
        }

        private static int Int(string s)
        {
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// #RRGGBB or #RRGGBBAA, turned premultiplied as the sprite batch blends.
        /// </summary>
        public static Color ParseColor(string s)
        {
            string hex = s.TrimStart('#');
            byte a = hex.Length == 8 ? Convert.ToByte(hex.Substring(6, 2), 16) : (byte)255;
            return Color.FromNonPremultiplied(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16), a);
        }
    }
}
