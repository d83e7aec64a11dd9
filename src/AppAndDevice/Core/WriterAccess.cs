// Stand-in for the device's shared context store (AppAndDevice.Core is outside the tree): the web
// service publishes the unit's context there, as JSON under a key, for the device's other programs.
using System.Collections.Concurrent;

namespace AppAndDevice.Core
{
    public class WriterAccess
    {
        private readonly ConcurrentDictionary<string, string> entries = new ConcurrentDictionary<string, string>();

        public static WriterAccess Instance { get; } = new WriterAccess();

        public void AddOrUpdate(string key, string value) => entries[key] = value;
    }
}
