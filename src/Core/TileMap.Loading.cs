using System;
using System.Collections.Generic;
using App.Strings;
using Effects2;
using Menus;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    public partial class TileMap
    {
        /// <summary>
        /// Sizes Cells and intensities from the wall grid, which must already be loaded: every
        /// cell starts as TileKind.B with full light.
        /// </summary>
        public void ResetTiles()
        {
            int columns = grid.GetLength(0), rows = grid.GetLength(1);
            Cells = new TileKind[columns, rows];
            intensities = new float[columns, rows];

            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    Cells[x, y] = TileKind.B;
                    intensities[x, y] = 1;
                }
            }
        }

        /// <summary>
        /// Loads a TMX file and its renderer. A blank or null path leaves the current map and
        /// renderer unchanged, and so does a file that fails to load: the load runs before the old
        /// renderer is disposed and its exception is discarded.
        /// </summary>
        public void TryLoadMap(string path, GraphicsDevice graphicsDevice)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            try
            {
                MapLoader.TileMap map = MapLoader.LoadMap(path, null);

                effectLayer?.Dispose();

                mapData = map;
                effectLayer = new TileMapRenderer(map, graphicsDevice);

                effectLayer.VisibleLayers = Zoom();
            }
            catch (Exception)
            {
                // No handler.
            }
        }

        /// <summary>
        /// The TMX layer names the renderer draws, compared case-insensitively. A new set is built
        /// on every call.
        /// </summary>
        public static HashSet<string> Zoom()
        {
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                StringTable.TileLayerName1(), StringTable.TileLayerName2(), StringTable.TileLayerName3(), StringTable.TileLayerName4(),
                StringTable.TileLayerName5(), StringTable.TileLayerName6(), StringTable.TileLayerName7(), StringTable.TileLayerName8(), StringTable.TileLayerName9()
            };
        }
    }
}
