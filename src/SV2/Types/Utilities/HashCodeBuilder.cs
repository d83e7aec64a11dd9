/*
 * Builds one hash code from values fed in by successive Add calls, each routing its hash through
 * UpdateHash; the result is read via Hash or the implicit int conversion. A running counter enters
 * the mix, so order matters.
 */
using System.Collections.Generic;

namespace SV2.Types.Utilities
{
    public class HashCodeBuilder
    {
        private int hash;
        private int counter;

        public delegate int HashCodeGeneratorDelegate(object obj);

        public HashCodeBuilder(int initialHashCode = 0)
        {
            hash = initialHashCode;
            counter = 0;
        }

        public int Hash { get { return hash; } }

        public static implicit operator int(HashCodeBuilder hashCodeBuilder)
        {
            return hashCodeBuilder.hash;
        }

        public static int DefaultHashCodeGenerator(object obj)
        {
            return obj?.GetHashCode() ?? 0;
        }

        public void Add(object obj, HashCodeGeneratorDelegate hashCodeGen = null)
        {
            hashCodeGen = hashCodeGen ?? DefaultHashCodeGenerator;
            UpdateHash(hashCodeGen(obj));
        }

        public void Add<T>(T obj, IEqualityComparer<T> equalityComparer)
        {
            int newHash = equalityComparer?.GetHashCode(obj) ?? 0;
            UpdateHash(newHash);
        }

        /// <summary>
        /// A null sequence leaves hash and counter untouched, whereas a null single object adds 0
        /// and still advances the counter.
        /// </summary>
        public void Add<T>(IEnumerable<T> objects, HashCodeGeneratorDelegate hashCodeGen = null)
        {
            if (objects != null)
            {
                hashCodeGen = hashCodeGen ?? DefaultHashCodeGenerator;
                foreach (var i in objects)
                {
                    UpdateHash(hashCodeGen(i));
                }
            }
        }

        public void Add(int integer)
        {
            UpdateHash(integer.GetHashCode());
        }

        public void Add(long longInteger)
        {
            UpdateHash(longInteger.GetHashCode());
        }

        public void Add(double doubleNumber)
        {
            UpdateHash(doubleNumber.GetHashCode());
        }

        public void Add(string stringValue)
        {
            var newHash = stringValue?.GetHashCode() ?? 0;
            UpdateHash(newHash);
        }

        private void UpdateHash(int newHash)
        {
            // By precedence this is (hash * 31) XOR (newHash + counter); e.g. from 0, adding 5
            // gives 5, then adding 2 gives 155 ^ 3 = 152.
            long a = this.hash * 31L ^ newHash + this.counter;
            // Folds the upper 32 bits into the lower ones before truncating to int.
            this.hash = (int)((a >> 32) ^ a);
            ++this.counter;
        }
    }
}
