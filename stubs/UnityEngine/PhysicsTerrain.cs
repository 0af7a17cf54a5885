// Stand-in for Unity's terrain: Terrain components and TerrainData with its size and detail (foliage) layers.
using System;

namespace UnityEngine
{
    public class DetailPrototype
    {
    }

    public class TerrainData : Object
    {
        private int detailSide;
        private DetailPrototype[] prototypes = new DetailPrototype[0];
        private int[][,] layers = new int[0][,];

        public Vector3 size { get; set; }
        /// <summary>
        /// Nothing here sets detailSide, so the detail size is always zero and only empty regions
        /// pass CheckRegion; Unity's size follows SetDetailResolution.
        /// </summary>
        public int detailWidth => detailSide;
        public int detailHeight => detailSide;

        public DetailPrototype[] detailPrototypes
        {
            get => prototypes;
            set
            {
                prototypes = value ?? new DetailPrototype[0];
                var kept = new int[prototypes.Length][,];
                for (int i = 0; i < kept.Length; i++) kept[i] = i < layers.Length ? layers[i] : new int[detailSide, detailSide];
                layers = kept;
            }
        }

        public int[,] GetDetailLayer(int xBase, int yBase, int width, int height, int layer)
        {
            CheckRegion(xBase, yBase, width, height, layer);
            var result = new int[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) result[y, x] = layers[layer][yBase + y, xBase + x];
            return result;
        }

        public void SetDetailLayer(int xBase, int yBase, int layer, int[,] details)
        {
            if (details == null) throw new ArgumentNullException(nameof(details));
            int height = details.GetLength(0), width = details.GetLength(1);
            CheckRegion(xBase, yBase, width, height, layer);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++) layers[layer][yBase + y, xBase + x] = details[y, x];
        }

        private void CheckRegion(int xBase, int yBase, int width, int height, int layer)
        {
            if (layer < 0 || layer >= layers.Length) throw new ArgumentOutOfRangeException(nameof(layer));
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > detailSide || yBase + height > detailSide)
                throw new ArgumentException("Trying to access out-of-bounds terrain detail data.");
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }
        public static Terrain[] activeTerrains => FindObjectsOfType<Terrain>();
    }
}
