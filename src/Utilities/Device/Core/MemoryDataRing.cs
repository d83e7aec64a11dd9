using System.Collections.Generic;
using System.Linq;

namespace Utilities.Device.Core
{
    /// <summary>
    /// The last entries inserted, each under its mark (marks rise with each insert); once full,
    /// each insert drops the oldest. Callers lock around it.
    /// </summary>
    public class MemoryDataRing<T>
    {
        private readonly int capacity;
        private readonly Queue<(long Mark, T Data)> entries;

        public MemoryDataRing(int capacity)
        {
            this.capacity = capacity;
            entries = new Queue<(long, T)>(capacity);
        }

        public void InsertData(long mark, T data)
        {
            if (entries.Count == capacity)
            {
                entries.Dequeue();
            }
            entries.Enqueue((mark, data));
        }

        /// <summary>
        /// The newest entry, or the default when the ring is empty.
        /// </summary>
        public T RetrieveLastData() => entries.Count == 0 ? default : entries.Last().Data;

        /// <summary>
        /// The entries whose mark is at least <paramref name="mark"/>, oldest first.
        /// </summary>
        public T[] GetDataSince(long mark) => entries.Where(e => e.Mark >= mark).Select(e => e.Data).ToArray();
    }
}
