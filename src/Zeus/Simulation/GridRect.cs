/*
 * Describes an axis-aligned block of grid cells by its inclusive integer edges, with a containment
 * test and JSON round-tripping under the keys left, bottom, right and top.
 */
using Dravetor.Simulation;
using WyrmTale;

namespace Zeus.Simulation
{
    public struct GridRect {
        public int Left;
        public int Bottom;
        public int Right;
        public int Top;

        public int Width
        {
            // Edges are inclusive, hence the +1: Left 2 and Right 5 span 4 cells.
            get { return Right + 1 - Left; }
        }

        public int Height
        {
            get { return Top + 1 - Bottom; }
        }

        /// <summary>
        /// Float positions are compared against int edges, so x = 5.5 with Right = 5 lies outside.
        /// </summary>
        public bool Contains(GridVector position)
        {
            if (position.x < Left) return false;
            if (position.x > Right) return false;
            if (position.y < Bottom) return false;
            if (position.y > Top) return false;

            return true;
        }

        public JSON ToJson()
        {
            return new JSON
            {
                ["left"] = Left,
                ["bottom"] = Bottom,
                ["right"] = Right,
                ["top"] = Top
            };
        }

        public static GridRect FromJson(JSON json)
        {
            return new GridRect
            {
                Left = json.ToInt("left"),
                Bottom = json.ToInt("bottom"),
                Right = json.ToInt("right"),
                Top = json.ToInt("top")
            };
        }
    }
}
