using UnityEngine;

namespace Zeus.Simulation.Navigation
{
    /// <summary>
    /// Interface for fill a navigation map given a list of cells to create more
    /// complex navigation maps.
    /// </summary>
    public interface INavMapDefiner
    {
        /// <summary>
        /// Process the cell and map to return a list of position to be included
        /// in the search.
        /// </summary>
        /// <param name="cell">The current cell position being set.</param>
        /// <param name="map">The current navigation map.</param>
        /// <returns>A list of positions to add to the search.</returns>
        GridVector[] PositionsToAdd(GridVector cell, NavigationMap map);

        /// <summary>
        /// Process the cell and map to return the heat value of the cell.
        /// </summary>
        /// <param name="cell">The current cell</param>
        /// <param name="map">The map to query</param>
        /// <returns>The new heat value.</returns>
        int HeatToSet(GridVector cell, NavigationMap map);
    }
}
