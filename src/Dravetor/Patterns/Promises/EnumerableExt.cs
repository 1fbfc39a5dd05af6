/*
 * Provides LINQ-style helpers: an empty sequence, and Each overloads that run an action on every
 * element at once, optionally with a zero-based index. LazyEach runs the action only as its
 * returned sequence is enumerated, again on each enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dravetor.Patterns.Promises {
  public static class EnumerableExt {
    public static IEnumerable<T> Empty<T>() {
      return new T[0];
    }

    public static IEnumerable<T> LazyEach<T>(this IEnumerable<T> source, Action<T> fn) {
      foreach (var s in source) {
        fn(s);
        yield return s;
      }
    }

    public static void Each<T>(this IEnumerable<T> source, Action<T> fn) {
      foreach (var s in source) {
        fn(s);
      }
    }

    public static void Each<T>(this IEnumerable<T> source, Action<T, int> fn) {
      var counter = 0;
      foreach (var s in source) {
        fn(s, counter);
        counter += 1;
      }
    }
  }
}
