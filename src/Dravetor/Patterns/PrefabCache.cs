/*
 * Maps asset path strings to loaded objects of type T. GetPrefab returns null for an unknown path,
 * and AddPrefab overwrites any entry for the same path.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dravetor.Patterns {
  public class PrefabCache<T> where T : Object {
    private Dictionary<string, T> prefabs = new Dictionary<string, T>();

    public bool ContainsPrefab(string assetPath) {
      return prefabs.ContainsKey(assetPath);
    }

    public T GetPrefab(string assetPath) {
      if (ContainsPrefab(assetPath)) {
        return prefabs[assetPath];
      } else {
        return null;
      }
    }

    public void AddPrefab(string assetPath, T prefab) {
      prefabs[assetPath] = prefab;
    }
    
  }
}
