// Stand-in for the game's art, sound and font content, none of which is in the tree. An asset that
// is not there is answered with a blank texture, a silent sound or song, or, for a SpriteFont, one
// real font rasterised from the Inter font that Myra ships, so that text stays visible. Effects and
// models are not made up: their loads fail as before.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using StbTrueTypeSharp;

namespace Core
{
    internal class PlaceholderContentManager : ContentManager
    {
        private readonly Dictionary<string, object> placeholders = new Dictionary<string, object>();

        public PlaceholderContentManager(IServiceProvider services, string rootDirectory) : base(services, rootDirectory)
        {
        }

        public override T Load<T>(string assetName)
        {
            try
            {
                return base.Load<T>(assetName);
            }
            catch (ContentLoadException) when (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(SoundEffect) || typeof(T) == typeof(Song) || typeof(T) == typeof(SpriteFont))
            {
                if (!placeholders.TryGetValue(assetName, out object asset))
                {
                    asset = placeholders[assetName] = CreatePlaceholder(typeof(T), assetName);
                }
                return (T)asset;
            }
        }

        // The placeholders go with the rest of the content, as the assets that base.Load reads
        // do: Game.Dispose unloads the content before it shuts the audio down, and a looping song
        // left playing past that is restarted by MonoGame's streaming thread with no streamer
        // left, an exception that ends the process.
        public override void Unload()
        {
            foreach (IDisposable asset in placeholders.Values.OfType<IDisposable>())
            {
                asset.Dispose();
            }
            placeholders.Clear();
            base.Unload();
        }

        private object CreatePlaceholder(Type type, string assetName)
        {
            GraphicsDevice device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            if (type == typeof(Texture2D))
            {
                return new Texture2D(device, 1, 1);
            }
            if (type == typeof(SoundEffect))
            {
                return new SoundEffect(new byte[2205 * 2], 22050, AudioChannels.Mono);
            }
            if (type == typeof(Song))
            {
                return Song.FromUri(assetName, new Uri(Path.Combine(AppContext.BaseDirectory, "silence.ogg")));
            }
            return CreateFont(device, 18f);
        }

        private static unsafe SpriteFont CreateFont(GraphicsDevice device, float pixelHeight)
        {
            const int first = 32, count = 95, size = 256;
            byte[] ttf;
            using (Stream stream = typeof(Myra.MyraEnvironment).Assembly.GetManifestResourceStream("Myra.Resources.Inter-Regular.ttf"))
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                ttf = memory.ToArray();
            }
            byte[] alpha = new byte[size * size];
            StbTrueType.stbtt_bakedchar[] baked = new StbTrueType.stbtt_bakedchar[count];
            StbTrueType.stbtt_BakeFontBitmap(ttf, 0, pixelHeight, alpha, size, size, first, count, baked);
            float ascent, descent, lineGap;
            fixed (byte* data = ttf)
            {
                StbTrueType.stbtt_GetScaledFontVMetrics(data, 0, pixelHeight, &ascent, &descent, &lineGap);
            }
            Color[] pixels = new Color[size * size];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(alpha[i], alpha[i], alpha[i], alpha[i]);
            }
            Texture2D texture = new Texture2D(device, size, size);
            texture.SetData(pixels);
            List<Rectangle> bounds = new List<Rectangle>();
            List<Rectangle> cropping = new List<Rectangle>();
            List<char> characters = new List<char>();
            List<Vector3> kerning = new List<Vector3>();
            for (int i = 0; i < count; i++)
            {
                StbTrueType.stbtt_bakedchar c = baked[i];
                bounds.Add(new Rectangle(c.x0, c.y0, c.x1 - c.x0, c.y1 - c.y0));
                cropping.Add(new Rectangle((int)c.xoff, (int)(ascent + c.yoff), c.x1 - c.x0, c.y1 - c.y0));
                characters.Add((char)(first + i));
                kerning.Add(new Vector3(0, c.xadvance, 0));
            }
            return new SpriteFont(texture, bounds, cropping, characters, (int)(ascent - descent + lineGap), 0, kerning, '?');
        }
    }
}
