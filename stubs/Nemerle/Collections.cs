// Stands in for the Nemerle runtime library: the Nemerle.Collections members that FormatHelper calls.
using System.Collections.Generic;
using Nemerle.Builtins;
using Nemerle.Core;

namespace Nemerle.Collections
{
  public static class NCollectionsExtensions
  {
    // folds from the first element to the last
    public static TAccu Fold<TAccu, T>(IEnumerable<T> source, TAccu init, Function<T, TAccu, TAccu> f)
    {
      var acc = init;
      foreach (var x in source)
        acc = f.apply(x, acc);
      return acc;
    }
  }

  public static class NList
  {
    public static list<T> ToList<T>(List<T> source)
    {
      list<T> result = list<T>.Nil._N_constant_object;
      for (int i = source.Count - 1; i >= 0; i--)
        result = new list<T>.Cons(source[i], result);
      return result;
    }
  }
}
