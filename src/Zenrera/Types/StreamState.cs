/*
 * Declares an empty internal type with no state or behaviour.
 */
namespace Zenrera.Types
{
    internal class StreamState
    {
        public StreamState()
        {
        }
    }
}
