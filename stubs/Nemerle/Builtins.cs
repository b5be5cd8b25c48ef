// Stands in for the Nemerle runtime library: the Nemerle.Builtins members that FormatHelper calls.
namespace Nemerle.Builtins
{
  public abstract class Function<T, R>
  {
    public abstract R apply(T arg);
  }

  public abstract class Function<T1, T2, R>
  {
    public abstract R apply(T1 arg1, T2 arg2);
  }

  public abstract class FunctionVoid<T>
  {
    public abstract void apply_void(T arg);
  }

  public sealed class Tuple<T1, T2>
  {
    public readonly T1 Field0;
    public readonly T2 Field1;

    public Tuple(T1 field0, T2 field1)
    {
      Field0 = field0;
      Field1 = field1;
    }
  }
}
