/*
 * Looks up a correction direction for a grid cell from a flat array covering a rectangle, and
 * returns None for any cell outside that rectangle.
 */
using Zeus.Simulation;

public class CorrectionArea
{
    public enum CorrectionDirection
    {
        None = 0,
        Up,
        Down,
        Left,
        Right,
    }

    public CorrectionDirection[] Map { get; set; }
    public GridRect Bounds { get; set; }

    public CorrectionDirection GetDirectionAt(GridVector gridPosition)
    {
        GridVector bottomLeftRelative = gridPosition - new GridVector(Bounds.Left, Bounds.Bottom);

        int totalCols = Bounds.Width;
        if (bottomLeftRelative.x >= totalCols || bottomLeftRelative.x < 0)
        {
            return CorrectionDirection.None;
        }

        if (bottomLeftRelative.y >= Bounds.Height || bottomLeftRelative.y < 0)
        {
            return CorrectionDirection.None;
        }

        // Rows are stored upward from Bounds.Bottom, so in a 4-wide area the cell at (2,1) from
        // the bottom-left corner reads Map[1*4+2], which is Map[6].
        return Map[(int)(bottomLeftRelative.y * totalCols + bottomLeftRelative.x)];
    }
}
