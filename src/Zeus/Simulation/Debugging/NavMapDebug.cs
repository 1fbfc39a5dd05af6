using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation.Debugging
{
	/// <summary>
	/// Paints a navigation map into a texture of the same size, one pixel per cell, for the heat
	/// map overlay: blocked cells red, empty cells black, heat as grey brightening toward the goals.
	/// </summary>
	public static class NavMapDebug
	{
		public enum HeatMapOverlayMode
		{
			GroundHeat,
		}

		public static void WriteToTexture(Texture2D texture, ClientState state, Faction faction, HeatMapOverlayMode mode)
		{
			if (texture == null)
			{
				return;
			}

			NavigationMap map = faction == Faction.Player2 ? state.Player2NavMap : state.Player1NavMap;
			int[] heat = map.HeatMap;
			int maxHeat = 1;
			for (int i = 0; i < heat.Length; i++)
			{
				maxHeat = Mathf.Max(maxHeat, heat[i]);
			}

			for (int i = 0; i < heat.Length; i++)
			{
				Color color;
				if (heat[i] == NavigationMap.Blocked)
				{
					color = Color.red;
				}
				else if (heat[i] == NavigationMap.Empty)
				{
					color = Color.black;
				}
				else
				{
					float value = 1f - (float)heat[i] / maxHeat;
					color = new Color(value, value, value, 1f);
				}
				texture.SetPixel(i % ClientState.NAV_MAP_WIDTH, i / ClientState.NAV_MAP_WIDTH, color);
			}
			texture.Apply();
		}
	}
}
