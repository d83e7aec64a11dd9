namespace SV2.Common
{
    public static class HashExtensions
    {
        /// <summary>
        /// Rotates hash left by two bits and adds value (0 for null), the step every GetHashCode
        /// of the model uses.
        /// </summary>
        public static int Append(this int hash, int? value = null)
        {
            return ((hash << 2) | (hash >> 30)) + (value ?? 0);
        }
    }
}
