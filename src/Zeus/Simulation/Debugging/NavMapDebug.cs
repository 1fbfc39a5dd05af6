using System.Linq;
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation.Debugging
{
    /// <summary>
    /// Draws a faction's navigation heat into a texture of the map's size, one pixel per cell:
    /// blocked cells red, cells no fill reached black, the others grey, brighter nearer an objective.
    /// </summary>
    public static class NavMapDebug
    {
        public enum HeatMapOverlayMode
        {
            GroundHeat,
            FlightHeat
        }

        public static void WriteToTexture(Texture2D texture, ClientState state, Faction faction, HeatMapOverlayMode mode)
        {
            if (texture == null)
            {
                return;
            }

            bool flight = mode == HeatMapOverlayMode.FlightHeat;
            NavigationMap map = faction == Faction.Player1
                ? (flight ? state.Player1FlightNavMap : state.Player1NavMap)
                : (flight ? state.Player2FlightNavMap : state.Player2NavMap);
            int[] heat = map.HeatMap;
            float hottest = Mathf.Max(1, heat.Max());

            for (int y = 0; y < texture.height; y++)
            {
                for (int x = 0; x < texture.width; x++)
                {
                    int cell = heat[y * texture.width + x];
                    if (cell == NavigationMap.Blocked)
                    {
                        texture.SetPixel(x, y, Color.red);
                    }
                    else if (cell == NavigationMap.Empty)
                    {
                        texture.SetPixel(x, y, Color.black);
                    }
                    else
                    {
                        float shade = 1f - cell / hottest;
                        texture.SetPixel(x, y, new Color(shade, shade, shade));
                    }
                }
            }
            texture.Apply();
        }
    }
}
