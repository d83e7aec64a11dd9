/*
 * Holds a decoder state and its Result as a protobuf-net contract, with value equality, hashing, a
 * text dump and deep copying. The operators, the Equals(object) override and the comparer methods
 * all route to Equals(DecodeStreamState). Equality and hashing use the same two members, so equal
 * instances hash alike. DeepClone builds the copy's Result through Result.DeepClone instead of
 * sharing the reference.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types
{
    [ProtoContract]
    public class DecodeStreamState : IEquatable<DecodeStreamState>, IEqualityComparer<DecodeStreamState>, IDeepCloneable
    {
        [ProtoMember(1)]
        public DecoderState State { get; set; }

        [ProtoMember(2)]
        public Result Result { get; set; }

        public static bool operator ==(DecodeStreamState? left, DecodeStreamState? right)
        {
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }

            return left.Equals(right);
        }

        public static bool operator !=(DecodeStreamState left, DecodeStreamState right)
        {
            return !(left == right);
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as DecodeStreamState);
        }

        /// <summary>
        /// Null is never equal, and the same reference always is. Instances of different runtime
        /// types are unequal even when their fields match. Result is compared with the == operator
        /// for Result.
        /// </summary>
        public bool Equals(DecodeStreamState? other)
        {
            if (other is null)
            {
                return false;
            }
            
            if(ReferenceEquals(this, other))
            {
                return true;
            }

            if(GetType() != other.GetType())
            {
                return false;
            }

            return this.State == other.State &&
                this.Result == other.Result;
        }

        /// <summary>
        /// Starts at 17, then for each member multiplies by 23 and adds that member's hash. The
        /// unchecked block lets overflow wrap, and a null Result is skipped. Example: a State
        /// hashing to 2 with a null Result gives 17*23+2 = 393.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;

                hash = hash * 23 + State.GetHashCode();

                if (Result != null)
                {
                    hash = hash * 23 + Result.GetHashCode();
                }

                return hash;
            }
        }

        public bool Equals(DecodeStreamState? decodeStreamState1, DecodeStreamState? decodeStreamState2)
        {
            return decodeStreamState1.Equals(decodeStreamState2);
        }

        public int GetHashCode(DecodeStreamState decodeStreamState)
        {
            return decodeStreamState.GetHashCode();
        }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("State: ").AppendLine(this.State.ToString());

            stringBuilder.Append("Result: ").AppendLine(this.Result != null ? this.Result.ToString() : "null");

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Virtual, so a derived type can return its own kind. The protected overload fills the
        /// supplied instance and returns it, or returns null when given null.
        /// </summary>
        public virtual object DeepClone()
        {
            return DeepClone(new DecodeStreamState());
        }

        protected DecodeStreamState DeepClone(DecodeStreamState obj)
        {
            if (obj != null)
            {
                obj.State = this.State;

                obj.Result = this.Result != null ? this.Result.DeepClone() as Result : null;
            }

            return obj;
        }

    }
}
