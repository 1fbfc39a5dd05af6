/*
 * Base for a bot that plays one faction. The constructor fixes the game, the faction and a per-bot
 * Random. Each Tick passes the current state and combat listener straight to the subclass's
 * MakeDecision. Subclasses also supply the Deck and Levels arrays, and can use the protected
 * helpers, which read castle, tower and troop positions from the state to pick a spawn x, the
 * nearest enemy tower or target, and tower counts. NotifyGameOver and UpdateDeck have empty
 * bodies.
 */
using System;

using log4net;

using Zeus.Messaging;

namespace Zeus.Simulation {

  public abstract class ABot {

    private static readonly ILog logger = LogManager.GetLogger(typeof(ABot));

    protected readonly AZeusGame game;
    protected readonly Faction faction;
    protected readonly System.Random rnd;

    /// <summary>
    /// This should define the deck the bot can use.
    /// </summary>
    public abstract int[] Deck { get; }

    public abstract int[] Levels { get; }

    public ABot(AZeusGame game, Faction faction) {
      this.game = game;
      this.faction = faction;
      rnd = new System.Random();
    }

    public void Tick(ZeusGameState gameState, ICombatEventListener listener) {
      MakeDecision(gameState, listener);
    }

    public void NotifyGameOver(ZeusSimulation.GameOverState arg1, int arg2, int arg3) {
    }

    public void UpdateDeck(Faction obj) {
    }

    protected abstract void MakeDecision(ZeusGameState gameState, ICombatEventListener listener);

    protected float getXSpawn(ZeusGameState state) {
      var own = state.GetFactionCastle(faction);
      var enemy = state.GetFactionCastle(faction.Enemy());
      // Takes the point Lerp gives at 0.3 between own and enemy castle, keeping only x; with a
      // linear Lerp and castles at x 100 and 900 this gives 340.
      return own.position.Lerp(0.3f, enemy.position).x;
    }

    protected GridVector FindClosestEnemyTower(ZeusGameState state) {

      var own = state.GetFactionCastle(faction);

      var smallestDist = float.MaxValue;
      SimTower targetTower = null;
      foreach (SimTower tower in state.AllTowers.Values) {
        if (tower.faction == faction) {
          continue;
        }

        // Distance is measured from the bot's own castle, not from its units; the strict < keeps
        // the first tower met on a tie.
        var dist = tower.position.Distance(own.position);

        if (dist < smallestDist) {
          smallestDist = dist;
          targetTower = tower;
        }
      }

      // With no tower of another faction left, the enemy castle becomes the target.
      if (targetTower == null) {
        var enemyCastle = state.GetFactionCastle(faction.Enemy());
        return enemyCastle.position;
      }

      return targetTower.position;
    }

    protected int countEnemyTowers(ZeusGameState state) {
      return CountFactionTowers(state, faction.Enemy());
    }

    protected int CountFactionTowers(ZeusGameState state, Faction searchFaction) {
      var towerCount = 0;
      try {
        foreach (SimTower t in state.AllTowers.Values) {
          if (t.faction != searchFaction) {
            continue;
          }
          towerCount += 1;
        }
      } catch (Exception e) {
        logger.Error("Bot failed to count towers", e);
        return 5;
      }
      return towerCount;
    }

    protected GridVector FindClosestEnemyUnit(ZeusGameState state) {

      var own = state.GetFactionCastle(faction);

      var smallestDist = float.MaxValue;
      SimCombatant targetUnit = null;
      // Troops, then towers, then castles share one running minimum, so on equal distance the kind
      // scanned earlier wins.
      foreach (SimTroop t in state.AllTroops.Values) {
        if (t.faction == faction) {
          continue;
        }

        var dist = t.position.Distance(own.position);

        if (dist < smallestDist) {
          smallestDist = dist;
          targetUnit = t;
        }
      }

      foreach (SimTower tower in state.AllTowers.Values) {
        if (tower.faction == faction) {
          continue;
        }

        var dist = tower.position.Distance(own.position);

        if (dist < smallestDist) {
          smallestDist = dist;
          targetUnit = tower;
        }
      }

      foreach (SimObstacle castle in state.AllCastles.Values) {
        if (castle.faction == faction) {
          continue;
        }

        var dist = castle.position.Distance(own.position);

        if (dist < smallestDist) {
          smallestDist = dist;
          targetUnit = castle;
        }
      }

      // (-1, -1) comes back when nothing of another faction exists, and callers must check for it.
      if (targetUnit == null) {
        // this is a weird situation
        return new GridVector(-1, -1);
      }

      return targetUnit.position;
    }
  }
}
