/*
 * Chooses and keeps two targets for a combatant on each tick: a navigation target to move toward
 * and a ranged combat target to fire at. Both are stored as combatant ids, with 0 meaning none. A
 * kept target is dropped once it no longer overlaps a retention range around the combatant. Only
 * then is the closest enemy inside the acquisition range searched for, using a filter chosen by
 * the targeting data.
 */
using System;
using Zeus.Gameplay;
using Zeus.Messaging;
using log4net;

namespace Zeus.Simulation {
    public class Targeting : ITargeting {
		
		private static readonly ILog logger = LogManager.GetLogger(typeof(Targeting));


		public enum TargetingFilterType { None, Beeline, Maprules }

		private readonly SimCombatant combatant;
		private readonly TargetingData targetingData;
		/// <summary>
		/// New targets are acquired within AwarenessRange, but a current navigation target is kept
		/// while it overlaps the combatant's radius plus AwarenessRangeSticky.
		/// </summary>
		private readonly GridVector awarenessStickPlusRadius;
		/// <summary>
		/// For ranged targets, CombatRange decides both acquiring and keeping. Here it is only
		/// widened by the combatant's radius.
		/// </summary>
		private readonly GridVector combatRangePlusRadius;

		public Targeting(SimCombatant combatant, GridVector combatantRadius, TargetingData data) {
			this.combatant = combatant;
			this.targetingData = data;

            // Maprules as the ranged filter is accepted, but a warning is logged.
            if (data.RangedFilter == TargetingFilterType.Maprules)
            {
                logger.WarnFormat("Ranged filter of targeting set to Maprules for unit {0}. Check Robin's general mental health state and if he is fine, then remove this warning.", combatant.GetCombatantData().Name);
            }

            this.awarenessStickPlusRadius = combatantRadius + data.AwarenessRangeSticky;
			this.combatRangePlusRadius = combatantRadius + data.CombatRange;
		}

		/// returns SimCombatant ID's, not strategstewardtroop id's. 0 if no target
		public int NavigationTargetID { get; private set; }
		public int RangedCombatTargetID { get; private set; }

		public TargetingData GetData() { return this.targetingData;	}

		public SimCombatant GetNavigationTarget(ZeusGameState state) {
			if(NavigationTargetID == 0) return null;
			return state.getCombatantByID(NavigationTargetID);
		}
		public SimCombatant GetRangedCombatTarget(ZeusGameState state) {
			if(RangedCombatTargetID == 0) return null;
			return state.getCombatantByID(RangedCombatTargetID);
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener) {
			// A None filter skips that update entirely, so GetFilterFunc never receives None from
			// here.
			if(targetingData.MovementFilter != TargetingFilterType.None) UpdateMovementTarget(state);
			if(targetingData.RangedFilter != TargetingFilterType.None) UpdateRangedTarget(state);
		}

		private void UpdateMovementTarget(ZeusGameState state) {
			// If the stored id no longer resolves to a combatant, curr is null and the code below
			// searches for a new target.
			var curr = GetNavigationTarget(state);
			var filterFunc = GetFilterFunc(targetingData.MovementFilter);

			// Overlap is tested between the combatant's sticky range and the target's own radius,
			// so larger targets stay selected slightly further out.
			if(curr != null && !ZeusGameState.RadiusTouchOrOverlap(combatant.position, awarenessStickPlusRadius, curr.position, curr.GetCombatantData().Radius)) 
				curr = null;
			if(curr == null) {
				curr = state.GetClosestObject(state, combatant.faction.Enemy(), combatant, targetingData.AwarenessRange, filterFunc);
				// The id is written only when a new search runs. A target still in range keeps its
				// id, and a failed search stores 0.
				NavigationTargetID = curr == null ? 0 : curr.id;
			}
		}

		private void UpdateRangedTarget(ZeusGameState state) {
			var curr = GetRangedCombatTarget(state);
			var filterFunc = GetFilterFunc(targetingData.RangedFilter);

			if(curr != null && !ZeusGameState.RadiusTouchOrOverlap(combatant.position, combatRangePlusRadius, curr.position, curr.GetCombatantData().Radius)) 
				curr = null;
			if(curr == null) {
				// Searches enemies of the combatant's faction within CombatRange, so an empty
				// result clears the ranged target to 0.
				curr = state.GetClosestObject(state, combatant.faction.Enemy(), combatant, targetingData.CombatRange, filterFunc);
				RangedCombatTargetID = curr == null ? 0 : curr.id;
			}
		}

        private Func<SimCombatant, ZeusGameState, bool> GetFilterFunc(TargetingFilterType filterType)
        {
			switch(filterType) {
				case TargetingFilterType.Beeline:
					return FilterTargetsBeeline;
				case TargetingFilterType.Maprules:
					return FilterTargetsMapRules;
				default:
					return null;
			}
		}

        private bool FilterTargetsMapRules(SimCombatant potentialVictim, ZeusGameState state)
        {
            if (!potentialVictim.IsTargetable(state))
            {
                return false;
            }

            if (potentialVictim.Hitpoints == null)
            {
                return false;
            }

            if (!potentialVictim.GetCombatantData().Tags.Match(targetingData.Whitelist, targetingData.Blacklist))
            {
                return false;
            }

            // Under the map rules, a target passes if a beeline attack is allowed between the
            // attacker's zone and the victim's zone, or if a navigation reversal is allowed
            // between them for this faction.
            var targetZone = ZeusSimulation.GetZone(potentialVictim.position);
            var sourceZone = ZeusSimulation.GetZone(combatant.position);

            if(ZeusSimulation.BeelineAttacksAllowed(sourceZone, targetZone))
            {
                return true;
            }

            if(ZeusSimulation.NavMapReversalAllowed(sourceZone, targetZone, combatant.faction))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the same checks as the map-rules filter without any zone restriction, so any
        /// targetable, tag-matching combatant with hitpoints qualifies.
        /// </summary>
        private bool FilterTargetsBeeline(SimCombatant potentialVictim, ZeusGameState state)
        {
            if (!potentialVictim.IsTargetable(state))
            {
                return false;
            }

            if (potentialVictim.Hitpoints == null)
            {
                return false;
            }

            if (!potentialVictim.GetCombatantData().Tags.Match(targetingData.Whitelist, targetingData.Blacklist))
            {
                return false;
            }

            return true;
        }
    }
}
