namespace SV2.Types.Extensions
{
    public static class DeepCloneExtensions
    {
        /// <summary>
        /// DeepClone typed as the source; null gives null.
        /// </summary>
        public static T DeepCloneInferred<T>(this T obj) where T : IDeepCloneable
        {
            return obj == null ? default : (T)obj.DeepClone();
        }
    }
}
