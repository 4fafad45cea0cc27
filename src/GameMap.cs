using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace AkaneTheKunoichi
{
    /// <summary>
    /// A level's tile grid, read from map/map{world}-{stage} by the content pipeline. Layer 0
    /// holds the tiles drawn and collided, layer 1 the entities, triggers and start/end tiles.
    /// Each layer is width × height numbers, row by row; 0 is an empty cell.
    /// </summary>
    public class GameMap
    {
        public int width;
        public int height;
        public List<int[]> layers;

        [ContentSerializerIgnore]
        public int tile_size;
        [ContentSerializerIgnore]
        public Canv Cx;
        [ContentSerializerIgnore]
        public MainPRG main_prg;
        [ContentSerializerIgnore]
        public int id_tile;
        [ContentSerializerIgnore]
        public int anim_background_tile;
        // One flag a cell and layer: false hides the cell from drawing and collision.
        [ContentSerializerIgnore]
        public bool[][] mask;

        public int Width() { return width; }
        public int Height() { return height; }
        public int WidthPixel() { return width * tile_size; }
        public int HeightPixel() { return height * tile_size; }

        public int GetTileAtPosition(int x, int y, int layer = 0)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return 0;
            if (mask != null && !mask[layer][y * width + x]) return 0;
            return layers[layer][y * width + x];
        }

        public int GetTileAtPositionPixel(int px, int py)
        {
            // Floor division, so pixels left of or above the map fall outside it.
            return GetTileAtPosition((int)System.Math.Floor((float)px / tile_size), (int)System.Math.Floor((float)py / tile_size));
        }

        /// <summary>
        /// Turns masking on with every cell shown, or off.
        /// </summary>
        public void SetMask(bool isMasked)
        {
            mask = null;
            if (!isMasked) return;
            mask = new bool[layers.Count][];
            for (int i = 0; i < layers.Count; i++)
            {
                mask[i] = new bool[width * height];
                for (int j = 0; j < mask[i].Length; j++) mask[i][j] = true;
            }
        }

        public void SetMaskAtPosition(int x, int y, int layer, bool isShown = false)
        {
            if (mask == null || x < 0 || y < 0 || x >= width || y >= height) return;
            mask[layer][y * width + x] = isShown;
        }

        /// <summary>
        /// Draws the shown layer-0 cells that are on screen, offset by (x, y) pixels. The cell
        /// equal to anim_background_tile alternates with the next tile of the set every 250 ms.
        /// </summary>
        public void Draw(float x, float y, long time)
        {
            for (int ty = 0; ty < height; ty++)
            {
                for (int tx = 0; tx < width; tx++)
                {
                    int n = GetTileAtPosition(tx, ty);
                    if (n == 0) continue;
                    float px = x + tx * tile_size, py = y + ty * tile_size;
                    if (!main_prg.isOnscreen(px, py, tile_size)) continue;
                    if (n == anim_background_tile) n += (int)(time / 250 % 2);
                    main_prg.DrawSingleTile(px, py, n, id_tile);
                }
            }
        }
    }
}
