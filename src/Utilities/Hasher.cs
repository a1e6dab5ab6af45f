/*
 * Combines hash codes with the 17/23 multiply-and-add pattern, and uses it for MultiKey, a
 * two-part key whose hash and equality both come from its two components.
 */
namespace CGWeb.Utilities
{
    internal static class Hasher
    {
        public static int Hash(params object[] args)
        {
            int hash = 17;
            foreach (object arg in args)
            {
                // A null argument contributes 0 and overflow wraps in the default unchecked
                // context; two nulls give (17*23)*23 = 8993.
                hash = hash*23 + (arg == null ? 0 : arg.GetHashCode());
            }
            return hash;
        }
    }

    public class MultiKey<TKey1, TKey2> : System.IEquatable<MultiKey<TKey1, TKey2>>
        where TKey1 : System.IEquatable<TKey1>
        where TKey2 : System.IEquatable<TKey2>
    {
        /// <summary>
        /// Both keys feed the hash on every call, so they must not change while the instance keys a
        /// hash table.
        /// </summary>
        public TKey1 Key1 { get; set; }
        public TKey2 Key2 { get; set; }

        public MultiKey(TKey1 key1, TKey2 key2)
        {
            Key1 = key1;
            Key2 = key2;
        }

        public override int GetHashCode()
        {
            return Hasher.Hash(Key1, Key2);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MultiKey<TKey1, TKey2>);
        }

        public bool Equals(MultiKey<TKey1, TKey2> other)
        {
            // A null other is unequal; components use their default comparers, so two null
            // components count as equal.
            if (other != null && System.Collections.Generic.EqualityComparer<TKey1>.Default.Equals(Key1, other.Key1))
            {
                return System.Collections.Generic.EqualityComparer<TKey2>.Default.Equals(Key2, other.Key2);
            }
            return false;
        }
    }
}
