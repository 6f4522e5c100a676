using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
    /// <summary>
    /// Reads a Tiled map (.tmx, orthogonal): its size, tile layers and tilesets, and the wall mask
    /// that seeds a custom map's grid. A file that is missing or not a valid map throws.
    /// </summary>
    internal static class MapLoader
    {
        // Tiled keeps the flip flags in the top bits of each global tile id.
        private const uint GidMask = 0x1FFFFFFF;

        internal sealed class TileLayer
        {
            public string Name;
            public bool Visible = true;
            public int[] Gids;          // one per cell, row by row; 0 = empty
        }

        internal sealed class Tileset
        {
            public int FirstGid;
            public int TileWidth, TileHeight, Columns, TileCount;
            public string ImagePath;    // full path of the tileset image
        }

        internal sealed class TileMap
        {
            public string Path;
            public int Columns, Rows, TileWidth, TileHeight;
            public List<TileLayer> Layers = new List<TileLayer>();
            public List<Tileset> Tilesets = new List<Tileset>();
            /// <summary>[x, y]: 1 = wall, 0 = walkable.</summary>
            public int[,] WallMask;

            public int GidAt(TileLayer layer, int x, int y) => layer.Gids[y * Columns + x];
        }

        /// <summary>
        /// wallLayers names the tile layers whose tiles are walls; null takes every layer whose
        /// name contains "wall". A map with no such layer has walls where no layer has a tile.
        /// The start map is game content, which is not in the tree (README): like other missing
        /// content it loads blank.
        /// </summary>
        public static TileMap LoadMap(string path, HashSet<string> wallLayers)
        {
            if (path == App.Strings.StringTable.StartMapName() && !File.Exists(path)) return new TileMap { Path = path, WallMask = new int[0, 0] };
            XElement root = XDocument.Load(path).Root;
            if (root == null || root.Name.LocalName != "map") throw new InvalidDataException(path);
            string folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));

            TileMap map = new TileMap
            {
                Path = path,
                Columns = Int(root, "width"),
                Rows = Int(root, "height"),
                TileWidth = Int(root, "tilewidth"),
                TileHeight = Int(root, "tileheight")
            };

            foreach (XElement ts in root.Elements("tileset"))
            {
                XElement def = ts;
                string tsFolder = folder;
                string source = (string)ts.Attribute("source");
                // An external tileset (.tsx) holds the definition; its image path is relative to it.
                if (source != null)
                {
                    string tsxPath = System.IO.Path.Combine(folder, source);
                    def = XDocument.Load(tsxPath).Root;
                    tsFolder = System.IO.Path.GetDirectoryName(tsxPath);
                }
                XElement image = def.Element("image");
                map.Tilesets.Add(new Tileset
                {
                    FirstGid = Int(ts, "firstgid"),
                    TileWidth = Int(def, "tilewidth"),
                    TileHeight = Int(def, "tileheight"),
                    Columns = Int(def, "columns"),
                    TileCount = Int(def, "tilecount"),
                    ImagePath = image == null ? null : System.IO.Path.Combine(tsFolder, (string)image.Attribute("source") ?? "")
                });
            }
            map.Tilesets.Sort((a, b) => a.FirstGid.CompareTo(b.FirstGid));

            foreach (XElement layer in root.Elements("layer"))
            {
                map.Layers.Add(new TileLayer
                {
                    Name = (string)layer.Attribute("name") ?? "",
                    Visible = (string)layer.Attribute("visible") != "0",
                    Gids = ReadData(layer.Element("data"), map.Columns * map.Rows)
                });
            }

            map.WallMask = new int[map.Columns, map.Rows];
            List<TileLayer> walls = map.Layers.Where(l => wallLayers != null
                ? wallLayers.Contains(l.Name)
                : l.Name.IndexOf("wall", StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            for (int y = 0; y < map.Rows; y++)
                for (int x = 0; x < map.Columns; x++)
                {
                    bool wall = walls.Count > 0
                        ? walls.Any(l => map.GidAt(l, x, y) != 0)
                        : map.Layers.All(l => map.GidAt(l, x, y) == 0);
                    map.WallMask[x, y] = wall ? 1 : 0;
                }
            return map;
        }

        /// <summary>Writes a one-line summary of a loaded map to the console log.</summary>
        public static void WriteReport(TileMap map)
        {
            if (map == null) return;
            int walls = 0;
            foreach (int w in map.WallMask) walls += w;
            Console.WriteLine($"{map.Path}: {map.Columns}x{map.Rows}, {map.Layers.Count} layers ({string.Join(", ", map.Layers.Select(l => l.Name))}), {map.Tilesets.Count} tilesets, {walls} walls");
        }

        private static int Int(XElement e, string name) => int.TryParse((string)e.Attribute(name), out int v) ? v : 0;

        /// <summary>Layer data in any of Tiled's encodings: XML tiles, CSV, or base64 (raw, zlib, gzip).</summary>
        private static int[] ReadData(XElement data, int count)
        {
            int[] gids = new int[count];
            if (data == null) return gids;
            string encoding = (string)data.Attribute("encoding");
            if (encoding == null)
            {
                int i = 0;
                foreach (XElement tile in data.Elements("tile"))
                {
                    if (i >= count) break;
                    gids[i++] = (int)(uint.TryParse((string)tile.Attribute("gid"), out uint g) ? g & GidMask : 0);
                }
            }
            else if (encoding == "csv")
            {
                string[] parts = data.Value.Split(new[] { ',', '\n', '\r', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parts.Length && i < count; i++)
                    gids[i] = (int)(uint.Parse(parts[i]) & GidMask);
            }
            else if (encoding == "base64")
            {
                byte[] raw = Convert.FromBase64String(data.Value.Trim());
                string compression = (string)data.Attribute("compression");
                if (compression == "zlib" || compression == "gzip")
                {
                    using var input = new MemoryStream(raw);
                    using Stream unpack = compression == "zlib" ? new ZLibStream(input, CompressionMode.Decompress) : new GZipStream(input, CompressionMode.Decompress);
                    using var output = new MemoryStream();
                    unpack.CopyTo(output);
                    raw = output.ToArray();
                }
                else if (compression != null) throw new InvalidDataException(compression);
                for (int i = 0; i < count && i * 4 + 3 < raw.Length; i++)
                    gids[i] = (int)(BitConverter.ToUInt32(raw, i * 4) & GidMask);
            }
            else throw new InvalidDataException(encoding);
            return gids;
        }
    }

    /// <summary>
    /// Draws a loaded Tiled map's tile layers, each map cell scaled to the game's tile size. Only
    /// the layers named in VisibleLayers are drawn (all visible layers when it is null).
    /// </summary>
    internal sealed class TileMapRenderer : IDisposable
    {
        private readonly MapLoader.TileMap map;
        private readonly Dictionary<MapLoader.Tileset, Texture2D> textures = new Dictionary<MapLoader.Tileset, Texture2D>();

        public HashSet<string> VisibleLayers { get; set; }

        public TileMapRenderer(MapLoader.TileMap map, GraphicsDevice graphicsDevice)
        {
            this.map = map ?? throw new ArgumentNullException(nameof(map));
            foreach (MapLoader.Tileset ts in map.Tilesets)
                if (ts.ImagePath != null && File.Exists(ts.ImagePath))
                    textures[ts] = Texture2D.FromFile(graphicsDevice, ts.ImagePath);
        }

        /// <summary>Draws the cells inside visibleBounds (world pixels) for which include is true.</summary>
        public void Draw(SpriteBatch spriteBatch, Rectangle visibleBounds, int tileSize, Func<int, int, bool> include)
            => DrawRegion(spriteBatch, visibleBounds, tileSize, include);

        public void DrawMap(SpriteBatch spriteBatch, int tileSize)
            => DrawRegion(spriteBatch, new Rectangle(0, 0, map.Columns * tileSize, map.Rows * tileSize), tileSize, null);

        public void DrawRegion(SpriteBatch spriteBatch, Rectangle area, int tileSize, Func<int, int, bool> include)
        {
            if (tileSize <= 0 || map.TileWidth <= 0) return;
            int startX = Math.Max(0, area.Left / tileSize), endX = Math.Min(map.Columns - 1, area.Right / tileSize);
            int startY = Math.Max(0, area.Top / tileSize), endY = Math.Min(map.Rows - 1, area.Bottom / tileSize);
            float scale = tileSize / (float)map.TileWidth;
            foreach (MapLoader.TileLayer layer in map.Layers)
            {
                if (VisibleLayers != null ? !VisibleLayers.Contains(layer.Name) : !layer.Visible) continue;
                for (int y = startY; y <= endY; y++)
                    for (int x = startX; x <= endX; x++)
                    {
                        int gid = map.GidAt(layer, x, y);
                        if (gid == 0 || (include != null && !include(x, y))) continue;
                        MapLoader.Tileset ts = TilesetFor(gid);
                        if (ts == null || ts.Columns <= 0 || !textures.TryGetValue(ts, out Texture2D tex)) continue;
                        int local = gid - ts.FirstGid;
                        Rectangle src = new Rectangle(local % ts.Columns * ts.TileWidth, local / ts.Columns * ts.TileHeight, ts.TileWidth, ts.TileHeight);
                        // Tiles taller than the grid stand on their cell's bottom edge, as in Tiled.
                        int w = (int)(ts.TileWidth * scale), h = (int)(ts.TileHeight * scale);
                        Rectangle dest = new Rectangle(x * tileSize, (y + 1) * tileSize - h, w, h);
                        spriteBatch.Draw(tex, dest, src, Color.White);
                    }
            }
        }

        private MapLoader.Tileset TilesetFor(int gid)
        {
            MapLoader.Tileset found = null;
            foreach (MapLoader.Tileset ts in map.Tilesets)
                if (ts.FirstGid <= gid) found = ts;
            return found;
        }

        public void Dispose()
        {
            foreach (Texture2D tex in textures.Values) tex.Dispose();
            textures.Clear();
        }
    }
}
