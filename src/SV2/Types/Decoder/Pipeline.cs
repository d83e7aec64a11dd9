using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;
using SV2.Types.Extensions;
using SV2.Types.Decoder.Extensions;
using SV2.Types.Utilities;

namespace SV2.Types.Decoder
{
    #region Pipeline class

    /// <summary>
    /// Device Audio/Video processing pipeline configuration
    /// </summary>
    [DataContract]
    [Serializable]
    [Api(Description = "Device Audio/Video processing pipeline configuration. See the Garvevik 6100 Series documentation (Garvevik 6100 Series.html), sections \"Audio/video processing pipeline\" and \"Garvevik 6100 Series decoder devices pipeline\" for more information.")]
    public class Pipeline : PipelineBase, IDeepCloneable
    {
        #region IDeepCloneable Impl

        public object DeepClone()
        {
            var result = new Pipeline();
            DeepClone(this, result);
            return result;
        }

        #endregion
    }

    #endregion

    #region IEqualityComparer<Pipeline>

    public class PipelineEqualityComparer : IEqualityComparer<Pipeline>
    {
        /// <summary>
        /// Gets or sets an action to perform before comparison (ex.: to comment some part of the topology before pipeline comparison)
        /// </summary>
        public Action<Pipeline> PreComparisonAction { get; set; }

        /// <summary>
        /// Prepares pipeline copy for comparison by performing PreComparisonAction if defined and pruning the copy.
        /// </summary>
        /// <param name="src">The source pipeline.</param>
        /// <returns>Pipeline copy defined for comparison</returns>
        public Pipeline PrepareForComparison(Pipeline src)
        {
            var newSrc = src;

            // Without an action the original pipeline is compared unchanged and unpruned; with
            // one, a deep copy is changed so the caller's pipeline is untouched.
            if (PreComparisonAction != null && src != null)
            {
                newSrc = src.DeepCloneInferred();
                PreComparisonAction(newSrc);

                // The action may set the pipeline to null only through the copy, so this guards
                // Prune against a null copy.
                if (newSrc == null)
                    return newSrc;

                newSrc.Prune();
            }

            return newSrc;
        }

        public bool Equals(Pipeline x, Pipeline y)
        {
            // If x is non-null but y is null, Equals receives null and returns false; a null x
            // equals only a null y.
            return x == null ? y == null : PrepareForComparison(x).Equals(PrepareForComparison(y));
        }

        public int GetHashCode(Pipeline obj)
        {
            // Hashing prepares the pipeline the same way as Equals so equal pipelines give equal
            // hashes; null hashes to 0.
            return PrepareForComparison(obj)?.GetHashCode() ?? 0;
        }
    }

    #endregion // IEqualityComparer<Pipeline>
}
