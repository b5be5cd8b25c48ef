// Stands in for the Nemerle runtime library: the Nemerle.Core members that FormatHelper calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Nemerle.Builtins;

namespace Nemerle.Core
{
  public abstract class list<T> : IEnumerable<T>
  {
    public sealed class Nil : list<T>
    {
      public static readonly Nil _N_constant_object = new Nil();

      private Nil()
      {
      }
    }

    public sealed class Cons : list<T>
    {
      public readonly T hd;
      public readonly list<T> tl;

      public Cons(T hd, list<T> tl)
      {
        this.hd = hd;
        this.tl = tl;
      }
    }

    public T Head
    {
      get
      {
        var cons = this as Cons;
        if (cons == null) throw new InvalidOperationException("Head of an empty list");
        return cons.hd;
      }
    }

    // folds from the last element to the first
    public TAccu FoldRight<TAccu>(TAccu acc, Function<T, TAccu, TAccu> f)
    {
      var cons = this as Cons;
      return cons == null ? acc : f.apply(cons.hd, cons.tl.FoldRight(acc, f));
    }

    public IEnumerator<T> GetEnumerator()
    {
      for (var l = this as Cons; l != null; l = l.tl as Cons)
        yield return l.hd;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }

  public abstract class option<T>
  {
    public sealed class None : option<T>
    {
      public static readonly None _N_constant_object = new None();

      private None()
      {
      }
    }

    public sealed class Some : option<T>
    {
      public readonly T val;

      public Some(T val)
      {
        this.val = val;
      }
    }
  }

  public class MatchFailureException : Exception
  {
  }
}
