/*
 * Keeps a back tower or castle dormant until a tower on the plot in front of it is dead or
 * missing, or until it has taken damage itself. LinkWithFrontTower must run after construction; it
 * calls FindPairedTowers to fill the watch list. Until then the list is null, and IsActive treats
 * a null list as active. Once activation happens, isActivated stays set and every later IsActive
 * call returns true at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using log4net;

namespace Zeus.Simulation
{
	public class BackTowerRules
	{
		static readonly ILog logger = LogManager.GetLogger(typeof(BackTowerRules));
		readonly SimCombatant combatant;
		readonly SimObstacle myPlot;
		List<SimTower> towersToWatch;
		bool isActivated;

		public BackTowerRules(SimCombatant combatant, ZeusSimulation simulation, SimObstacle myPlot)
		{
			this.combatant = combatant;
			this.myPlot = myPlot;
		}

		public void LinkWithFrontTower(ZeusSimulation simulation)
		{
			towersToWatch = FindPairedTowers(simulation, myPlot);
		}

		public bool IsActive()
		{
			if (isActivated)
			{
				return true;
			}

			// A null or empty watch list activates at once. That covers no link yet, a plot type
			// with no pairing, and a failed lookup.
			if (towersToWatch == null || towersToWatch.Count <= 0)
			{
				isActivated = true;
				return true;
			}

			foreach (var tower in towersToWatch)
			{
				// One dead or hitpoint-less watched tower is enough to activate. Clearing the list
				// stops later scans.
				if (tower.Hitpoints == null || tower.Hitpoints.IsDead)
				{
					towersToWatch.Clear();
					isActivated = true;
					return true;
				}
			}

			// A combatant with no hitpoints counts as active. Otherwise any damage taken, so that
			// current health is below max, activates it.
			if (combatant.Hitpoints == null)
			{
				isActivated = true;
			}
			else if (combatant.Hitpoints.GetCurrentHealth() < combatant.Hitpoints.GetMaxHealth())
			{
				isActivated = true;
			}

			return isActivated;
		}

		/// <summary>
		/// Pairs a back top plot with the front top plot and a back bottom plot with the front
		/// bottom plot. A castle watches both back plots. Other plot types, and any exception
		/// raised during a lookup, give null.
		/// </summary>
		List<SimTower> FindPairedTowers(ZeusSimulation simulation, SimObstacle myPlot)
		{
			var list = new List<SimTower>();
			try
			{
				switch (myPlot.ObstacleDefinition.ObstacleType)
				{
					case ObstacleData.Type.TowerPlotBackTop:
						var frontTopPlot = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotFrontTop, combatant.faction);
						list.Add(frontTopPlot.GetCurrentTower());
						return list;
					case ObstacleData.Type.TowerPlotBackBottom:
						var frontBottomPlot = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotFrontBottom, combatant.faction);
						list.Add(frontBottomPlot.GetCurrentTower());
						return list;
					case ObstacleData.Type.Castle:
						var frontTopPlot1 = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotBackTop, combatant.faction);
						list.Add(frontTopPlot1.GetCurrentTower());
						var frontBottomPlot1 = simulation.GetPlotOfType(ObstacleData.Type.TowerPlotBackBottom, combatant.faction);
						list.Add(frontBottomPlot1.GetCurrentTower());
						return list;
				}
			}
			catch (Exception e)
			{
				logger.ErrorFormat("Failed to get paired tower for plot {0} of type {1}", myPlot.id, myPlot.ObstacleDefinition.ObstacleType, e);
			}

			return null;
		}
	}
}
