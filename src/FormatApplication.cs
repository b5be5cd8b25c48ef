/*
 * Records sets of distinct values observed under each key and writes them out as a text report.
 * ValueTracker keeps one HashSet per key in a dictionary, creating it on a key's first observation
 * and using any comparers given at construction. Output goes through two replaceable key and
 * element printer functions, which default to ToString; ASCIIBytes and HexBytes are static
 * byte-array formatters. ListComparator supplies element-wise list equality, so list-typed keys
 * can be compared by content, and Application holds small helpers that run an action on a value or
 * on each list item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Nemerle.Builtins;
using Nemerle.Collections;
using Nemerle.Core;

namespace FormatHelper
{
    internal static class Application
    {
        // ***** syntax extensions 
        public static T op_LeftShift<T> (T o, FunctionVoid<T> f)
        {
            f.apply_void (o);
            return o;
        }

        /// <summary>
        /// Applies f to each element of the Nemerle list, front to back.
        /// </summary>
        public static void Apply<T> (list<T> ol, FunctionVoid<T> f)
        {
            foreach (T r in ol) f.apply_void (r);
        }                

    }

    public class ListComparator<T0, T1> : IEqualityComparer<T0> where T0: IList<T1> where T1: IComparable
    {
        /// <summary>
        /// Lists of different length are unequal and two empty lists are equal; otherwise both
        /// enumerators advance in step. Equal counts mean e2's MoveNext result need not be checked.
        /// Example: [1,2] against [1,3] passes the first pair, then 2 against 3 gives a nonzero
        /// CompareTo and the result is false.
        /// </summary>
        public bool Equals (T0 e1, T0 e2)
        {
            bool result;
            if (e1.Count != e2.Count)
                result = false;
            else if (e1.Count == 0)
                result = true;
            else 
            {
                IEnumerator<T1> e1_enum = e1.GetEnumerator (), e2_enum = e2.GetEnumerator ();
                e1_enum.MoveNext ();
                e2_enum.MoveNext ();
		
                while (true) 
                {
                    if (e1_enum.Current.CompareTo (e2_enum.Current) != 0)
                        result = false;
                    else
                    {
                        e2_enum.MoveNext ();

                        // Once e1 has no more elements and every pair compared equal, the loop
                        // ends with true.
                        if (e1_enum.MoveNext ())
                            continue;

                        result = true;
                    }

                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Hashes only the first element, which agrees with Equals because equal lists share their
        /// first element; empty lists hash to 0.
        /// </summary>
        public int GetHashCode (T0 e)
        {
            if (e.Count == 0)
                return 0;
            return e[0].GetHashCode ();
        }

    }

    public class ValueTracker<T0, T1>
    {
        private Function<T0, string> block_printer;
        private Function<T1, string> element_printer;

        /// <summary>
        /// Maps each key to its set of distinct observations.
        /// </summary>
        public Dictionary<T0, HashSet<T1>> blocks;
        private readonly option<IEqualityComparer<T0>> BlockComparer;
        /// <summary>
        /// When Some, this comparer is passed into every set that CreateBlock builds; when None,
        /// sets use default equality.
        /// </summary>
        private readonly option<IEqualityComparer<T1>> ElementComparer;

        public ValueTracker ()
        {
            init ();
            BlockComparer = option<IEqualityComparer<T0>>.None._N_constant_object;
            ElementComparer = option<IEqualityComparer<T1>>.None._N_constant_object;
            blocks = new Dictionary<T0, HashSet<T1>> ();
        }

        public ValueTracker (IEqualityComparer<T0> cmp1)
        {
            init ();
            BlockComparer = new option<IEqualityComparer<T0>>.Some (cmp1);
            ElementComparer = option<IEqualityComparer<T1>>.None._N_constant_object;
            blocks = new Dictionary<T0, HashSet<T1>> (cmp1);
        }

        public ValueTracker (IEqualityComparer<T1> cmp1)
        {
            init ();
            BlockComparer = option<IEqualityComparer<T0>>.None._N_constant_object;
            ElementComparer = new option<IEqualityComparer<T1>>.Some (cmp1);
            blocks = new Dictionary<T0, HashSet<T1>> ();
        }

        public ValueTracker (IEqualityComparer<T0> cmp1, IEqualityComparer<T1> cmp2)
        {
            init ();
            BlockComparer = new option<IEqualityComparer<T0>>.Some (cmp1);
            ElementComparer = new option<IEqualityComparer<T1>>.Some (cmp2);
            blocks = new Dictionary<T0, HashSet<T1>> (cmp1);
        }


        /// <summary>
        /// Installs ToString-based printers; each constructor calls this first.
        /// </summary>
        private void init ()
        {
            block_printer = new DefaultPrinter<T0> ();
            element_printer = new DefaultPrinter<T1> ();
        }

        public Function<T0, string> BlockPrinter
        {
            set {block_printer = value;}
            get {return block_printer;}
        }

        public Function<T1, string> ElementPrinter
        {
            set {element_printer = value;}
            get {return element_printer;}
        }

        public static string ASCIIBytes (byte[] bs)
        {
            // Decodes the bytes as ASCII, so bytes above 127 come out as '?'.
            return new ASCIIEncoding ().GetString (bs);
        }

        public static string HexBytes (byte[] bs)
        {
            // Folds left to right from an empty string, appending each byte as two lowercase hex
            // digits: {10, 255} gives "0aff".
            return NCollectionsExtensions.Fold<string, byte> (bs, "", new HexAppender ());
        }

        protected void CreateBlock (T0 name)
        {
            HashSet<T1> b;

            // Any option that is neither Some nor the shared None instance throws
            // MatchFailureException.
            if (ElementComparer is option<IEqualityComparer<T1>>.Some)
                b = new HashSet<T1> (((option<IEqualityComparer<T1>>.Some) ElementComparer).val);
            else if (ReferenceEquals (ElementComparer, option<IEqualityComparer<T1>>.None._N_constant_object))
                b = new HashSet<T1> ();
            else
                throw new MatchFailureException ();

            blocks [name] = b;
        }

        /// <summary>
        /// Creates the key's set on first use, then returns true only when the value was not
        /// already in that set.
        /// </summary>
        public bool AddObservation (T0 name, T1 observ)
        {
            HashSet<T1> x = null;

            if (! blocks.TryGetValue (name, out x)) 
            {
                CreateBlock (name);
                x = blocks [name];
            }

            return x.Add (observ);
        }

        /// <summary>
        /// Writes a header, then for each key its printed name with a colon and, on the next line,
        /// its elements each followed by a space, in dictionary and set enumeration order.
        /// </summary>
        public void Report (TextWriter tw)
        {
            tw.Write ("ValueTracker report:\n");

            foreach (KeyValuePair<T0, HashSet<T1>> kv in blocks) 
            {
                tw.Write (block_printer.apply (kv.Key) + ":\n");

                foreach (T1 v in kv.Value) 
                   tw.Write (element_printer.apply (v) + " ");

                tw.Write ("\n");
            }
        }

        private sealed class DefaultPrinter<T> : Function<T, string>
        {
            public override string apply (T value)
            {
                return value.ToString ();
            }
        }

        private sealed class HexAppender : Function<byte, string, string>
        {
            public override string apply (byte n, string a)
            {
                return a + Convert.ToString (n, 16).PadLeft (2, '0');
            }
        }
    }

}
