using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// One pool is shared per element type, and the pool is given a callback that clears each list. A
/// list must not be used after Release.
/// </summary>
internal static class ListPool<T>
{
    // Object pool to avoid allocations.
    private static readonly ObjectPool<List<T>> SListPool = new ObjectPool<List<T>>(null, l => l.Clear());

    [PublicAPI]
    public static List<T> Get()
    {
        return SListPool.Get();
    }

    [PublicAPI]
    public static void Release(List<T> toRelease)
    {
        SListPool.Release(toRelease);
    }
}

public static class Utils
{
    /// <summary>
    /// Adds the item unless the list already holds it.
    /// </summary>
    public static void AddUnique<T>(this List<T> list, T item)
    {
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    /// <summary>
    /// Local bounds for RectTransform (for UI element).
    /// </summary>
    /// <param name="pContent"></param>
    /// <returns></returns>
    public static Bounds GetBounds(this RectTransform pContent)
    {
        // Seeded with extreme values so the first corner always replaces them.
        var lMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var lMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        // get local corners
        var lCorners = new Vector3[4];
        pContent.GetLocalCorners(lCorners);
        // check for existing min value and overwrite if new one is lower

        // check for existing max value and overwrite if new one is higher
        for (var lInd = 0; lInd < 4; lInd++)
        {
            var lCorner = lCorners[lInd];
            lMin = Vector3.Min(lCorner, lMin);
            lMax = Vector3.Max(lCorner, lMax);
        }


        // Starts as a zero-size box at the minimum corner and grows to the maximum. A 100 x 50
        // rect with a centred pivot gives centre (0,0) and size (100,50,0) in its own local space.
        var lBounds = new Bounds(lMin, Vector3.zero);
        lBounds.Encapsulate(lMax);

        return lBounds;
    }
}
