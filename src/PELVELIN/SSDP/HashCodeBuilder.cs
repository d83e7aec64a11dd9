/*
 * Combines values into one order-sensitive int hash. Every Add overload feeds UpdateHash, which
 * mixes the running hash with the new value and a call counter. The result is read through Hash or
 * the implicit int conversion.
 */
using System.Collections.Generic;

namespace PELVELIN.SSDP
{
    internal class HashCodeBuilder
    {
        private int hash;
        /// <summary>
        /// Counts updates, so the same value at another position changes the hash differently.
        /// </summary>
        private int counter;

        public HashCodeBuilder(int initialHashCode = 0)
        {
            hash = initialHashCode;
            counter = 0;
        }

        public delegate int HashCodeGeneratorDelegate(object obj);

        public int Hash => hash;

        public static implicit operator int(HashCodeBuilder hashCodeBuilder) => hashCodeBuilder.hash;

        public static int DefaultHashCodeGenerator(object obj) => obj != null ? obj.GetHashCode() : 0;

        public void Add(object obj, HashCodeGeneratorDelegate hashCodeGen = null) => UpdateHash((hashCodeGen ?? DefaultHashCodeGenerator)(obj));

        /// <summary>
        /// A null comparer still adds 0 and advances the counter.
        /// </summary>
        public void Add<T>(T obj, IEqualityComparer<T> equalityComparer) => UpdateHash(equalityComparer != null ? equalityComparer.GetHashCode(obj) : 0);

        public void Add<T>(IEnumerable<T> objects, HashCodeGeneratorDelegate hashCodeGen = null)
        {
            // A null sequence leaves hash and counter untouched, unlike a null object or string,
            // which adds 0.
            if (objects != null)
            {
                foreach (T o in objects)
                {
                    UpdateHash((hashCodeGen ?? DefaultHashCodeGenerator)(o));
                }
            }
        }

        public void Add(int integer) => UpdateHash(integer.GetHashCode());

        public void Add(long longInteger) => UpdateHash(longInteger.GetHashCode());

        public void Add(double doubleNumber) => UpdateHash(doubleNumber.GetHashCode());

        public void Add(string stringValue) => UpdateHash(stringValue != null ? stringValue.GetHashCode() : 0);

        private void UpdateHash(int newHash)
        {
            // Example: hash 5, counter 1, new value 5 gives 155 ^ 6 = 157.
            var longResult = unchecked(((long)(hash * 31L))) ^ ((long)unchecked(newHash + counter));
            // Folds the upper 32 bits into the lower so they are not dropped when narrowing to
            // int.
            hash = unchecked((int)(longResult >> 32)) ^ unchecked((int)longResult);
            counter++;
        }
    }
}
