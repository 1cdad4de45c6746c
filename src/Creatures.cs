using System;
using System.Collections.Generic;
using UnityEngine;

namespace MELLAFEN
{
  /// <summary>
  /// Holds the player and the monster list for the game state; the Save members are persisted.
  /// </summary>
  [RegisterInState]
  public class Creatures : IWrapTypeOnSave
  {
    [Save]
    public Player Player;

    /// <summary>
    /// Each event starts with an empty handler, so Invoke never hits a null delegate even with no
    /// subscribers.
    /// </summary>
    public event Action<CreatureData, float> MonsterKilled = (a,b) => { };
    public event Action<CreatureData, DamageHitInfo, InjureResult> MonsterInjured = (a, b, c) => { }; 
    public event Action<CreatureData, BaseEffect> EffectCreated = (a, b) => { };
    public event Action<CreatureData> CreatureResurrected = (a) => { };
    [Save]
    public int CreatureIdCounter { get; private set; } = 1;

    [Save]
    public List<Creature> Monsters = new List<Creature>();

    public readonly Dictionary<Creature, float> MonstersToRelease = new Dictionary<Creature, float>();

    public void RaiseMonsterKilled(CreatureData creatureData, float delay)
    {
      MonsterKilled.Invoke(creatureData, delay);
    }

    public void RaiseMonsterInjured(CreatureData creatureData, DamageHitInfo damageHitInfo, InjureResult injureResult)
    {
      MonsterInjured.Invoke(creatureData, damageHitInfo, injureResult);
    }

    /// <summary>
    /// Matches only on monster positions; the player's cell is not checked.
    /// </summary>
    public bool IsMonsterExist(CellPosition position)
    {
      foreach (var monster in Monsters)
      {
        if (monster.CreatureData.Position.X == position.X && monster.CreatureData.Position.Y == position.Y)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Returns null when no monster is on the cell, and also when the creature there is not a
    /// Monster.
    /// </summary>
    public Monster GetMonster(int x, int y)
    {
      for (var index = 0; index < Monsters.Count; index++)
      {
        var monster = Monsters[index];
        if (monster.CreatureData.Position.X == x && monster.CreatureData.Position.Y == y)
          return monster as Monster;
      }
      return null;
    }

    public Creature GetCreature(int id)
    {
      // Assumes Player is set; a null Player throws here, unlike the positional overloads.
      if (Player.CreatureData.UniqueId == id)
        return Player;

      for (var index = 0; index < Monsters.Count; index++)
      {
        var monster = Monsters[index];
        if (monster.CreatureData.UniqueId == id)
          return monster;
      }

      return null;
    }

    /// <summary>
    /// The player wins over any monster sharing the same cell.
    /// </summary>
    public Creature GetCreature(int x, int y)
    {
      if (Player != null && Player.CreatureData.Position.X == x && Player.CreatureData.Position.Y == y)
        return Player;

      return GetMonster(x, y);
    }
    
    public Creature GetCreature(CellPosition position)
    {
      if (Player != null && Player.CreatureData.Position.Equals(position))
        return Player;

      return GetMonster(position.X, position.Y);
    }

    /// <summary>
    /// Returns the first leader found in the group, or -1 when the group has no leader. The foreach
    /// casts every entry to Monster, so a non-Monster creature in the list throws.
    /// </summary>
    public int GetLeaderId(int groupIndex)
    {
      foreach (Monster monster in Monsters)
      {
        if (monster.GroupIndex == groupIndex && monster.IsLeader)
          return monster.CreatureData.UniqueId;
      }

      return -1;
    }
    
    /// <summary>
    /// Collects all the allies of the specified source creature and returns them in a list.
    /// </summary>
    /// <param name="source">The source creature for which the allies are to be determined.</param>
    /// <param name="allies">The list to which the allies will be added.</param>
    /// <param name="includeSelf">Indicates whether the source creature should be included in the list of allies.</param>
    public void GetAllies(CreatureData source, List<Creature> allies, bool includeSelf = false)
    {
      // The list is cleared first, so callers can reuse one buffer. Only monsters are considered,
      // never the player.
      allies.Clear();
      foreach (var monster in Monsters)
      {
        // Self is excluded by reference comparison of CreatureData, not by id.
        if (!includeSelf && monster.CreatureData == source)
          continue;
        
        if (monster.CreatureData.IsAlly(source))
        {
          allies.Add(monster);
        }
      }
    }

    /// <summary>
    /// Retrieves the count of allies for a given creature.
    /// </summary>
    /// <param name="source">The specified creature.</param>
    /// <param name="includeSelf">Specifies whether to include the specified creature as an ally.</param>
    /// <returns>The number of allies for the specified creature.</returns>
    public int GetAlliesCount(CreatureData source, bool includeSelf = false)
    {
      var count = 0;
      foreach (var monster in Monsters)
      {
        if (!includeSelf && monster.CreatureData == source)
          continue;
        
        if (monster.CreatureData.IsAlly(source))
        {
          count++;
        }
      }
      return count;
    }

    /// <summary>
    /// Tries to pick a random ally for a source creature.
    /// </summary>
    /// <param name="source">The source creature for which to pick a random ally.</param>
    /// <param name="ally">An out parameter that represents the randomly picked ally. If no ally is found, null is returned.</param>
    /// <param name="includeSelf">Determines whether the source creature should be included as a possible ally. Default is false.</param>
    /// <returns>True if a random ally is successfully picked, otherwise false.</returns>
    public bool TryPickRandomAlly(CreatureData source, out Creature ally, bool includeSelf = false)
    {
      // Stays null and the method returns false when no ally matches.
      ally = null;
      int count = 0;
      for (int i = 0; i < Monsters.Count; i++)
      {
        var creature = Monsters[i];
        var monster = creature.CreatureData;
      
        if (!includeSelf && monster == source)
          continue;

        if (!monster.IsAlly(source)) continue;
      
        // Reservoir sampling: the k-th matching ally replaces the current pick with chance 1/k, so
        // each ally ends up chosen with equal odds in a single pass. With three allies the last is
        // taken at 1/3, the second survives at 1/2 * 2/3 = 1/3.
        if (UnityEngine.Random.Range(0, ++count) == 0)
          ally = creature;
      }

      return ally != null;
    }

    public void RaiseEffectCreated(Creature creature, BaseEffect effect)
    {
      EffectCreated?.Invoke(creature.CreatureData, effect);
    }
    
    public void RaiseCreatureRessurected(CreatureData creatureData)
    {
      CreatureResurrected?.Invoke(creatureData);
    }
    
    /// <summary>
    /// Appends to the buffer without clearing it; the return value counts only the creatures added
    /// by this call. Distance is Euclidean between cell coordinates, not grid steps.
    /// </summary>
    public int CollectCreaturesInRadius(
      CellPosition center,
      int radius,
      List<Creature> buffer,
      Creature self = null,
      bool includeSelf = false,
      bool includePlayer = true
    )
    {
      var count = 0;

      if (includePlayer && Player != null)
      {
        var p = Player;
        // The player is skipped only when it is the same object as self and includeSelf is false;
        // a null self never excludes it.
        if ((includeSelf || !ReferenceEquals(p, self)) &&
            Vector2.Distance(
              new Vector2(p.CreatureData.Position.X, p.CreatureData.Position.Y),
              new Vector2(center.X, center.Y)) <= radius + 0.0001f)
        {
          buffer.Add(p);
          count++;
        }
      }

      foreach (var monster in Monsters)
      {
        // Monsters get the same self check as the player.
        if (!includeSelf && ReferenceEquals(monster, self)) continue;
        if (Vector2.Distance(
          new Vector2(monster.CreatureData.Position.X, monster.CreatureData.Position.Y),
          new Vector2(center.X, center.Y)) <= radius + 0.0001f)
        {
          buffer.Add(monster);
          count++;
        }
      }

      return count;
    }
  }
}
