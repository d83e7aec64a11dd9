/*
 * Represents an outcome as a value, its source, a details text and an optional inner result that
 * forms a cause chain. It is a protobuf contract with DeviceResult as a subtype. Equality,
 * hashing, string output and deep cloning all recurse through InnerResult. Subclasses extend
 * output and cloning through the protected AppendToString and DeepClone(Result) hooks.
 */
using System;
using System.Text;
using Garvevik.SV2Client.Lib;
using ProtoBuf;

namespace Garvevik.Types
{
  [ProtoContract]
  [ProtoInclude(1, typeof(DeviceResult))]
  public class Result : IDeepCloneable
  {
    /// <summary>
    /// Backing field for Value; AppendToString reads it directly instead of going through the
    /// property.
    /// </summary>
    private ResultValue resultValue;

    public Result()
    {
    }

    public Result(ResultValue value, ResultSource source)
    {
      Value = value;
      Source = source;
    }

    public Result(ResultValue value, ResultSource source, Result innerResult) : this(value, source)
    {
      InnerResult = innerResult;
    }

    public Result(ResultValue value, ResultSource source, string details) : this(value, source)
    {
      if (details == null)
      {
        throw new ArgumentNullException("message");
      }
      if (string.IsNullOrEmpty(details))
      {
        throw new ArgumentException("String can't be empty; supply messsage or use other constructor", "message");
      }
      Details = details;
    }

    public Result(ResultValue value, ResultSource source, string details, Result innerResult) : this(value, source, details)
    {
      InnerResult = innerResult;
    }

    public bool IsSuccess => Value == ResultValue.Success;

    [ProtoMember(2)]
    public ResultValue Value
    {
      get
      {
        return resultValue;
      }
      set
      {
        resultValue = value;
        // Every assignment replaces Details with the enum name: setting ResultValue.Error makes
        // Details "Error". Any custom text must therefore be set after Value, as the details
        // constructor does through its chained call.
        Details = value.ToString();
      }
    }

    [ProtoMember(3)]
    public ResultSource Source { get; set; }

    [ProtoMember(4)]
    public Result InnerResult { get; set; }

    [ProtoMember(5)]
    public string Details { get; set; }

    public static implicit operator bool(Result result) => result.IsSuccess;

    public static implicit operator ResultValue(Result result) => result.Value;

    /// <summary>
    /// Two nulls are equal, and a null never equals a non-null. Otherwise Equals runs, and it
    /// compares InnerResult through this operator, so the whole cause chain is compared.
    /// </summary>
    public static bool operator ==(Result left, Result right) => left?.Equals(right) ?? right is null;

    public static bool operator !=(Result left, Result right) => !(left == right);

    /// <summary>
    /// Results are equal by value: same type, value, source, details and cause chain.
    /// </summary>
    public override bool Equals(object obj) => obj is Result other && GetType() == other.GetType() &&
      Value == other.Value && Source == other.Source && Details == other.Details && InnerResult == other.InnerResult;

    /// <summary>
    /// Uses the same fields as Equals, so equal results get equal hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Value, Source, Details, InnerResult);

    public override string ToString()
    {
      StringBuilder builder = new StringBuilder();
      AppendToString(builder);
      if (InnerResult != null)
      {
        builder.Append(Environment.NewLine).Append(" => caused by ").Append(InnerResult.ToString());
      }
      return builder.ToString();
    }

    public virtual object DeepClone()
    {
      // InnerResult is cloned as well, so the clone keeps the cause chain.
      return DeepClone(new Result(Value, Source));
    }

    /// <summary>
    /// Fills an instance made by the caller, so an override can pass in a subclass object. Value is
    /// copied before Details because the Value setter would overwrite copied details.
    /// </summary>
    protected Result DeepClone(Result obj)
    {
      if (obj == null)
      {
        return null;
      }
      obj.Value = Value;
      obj.Details = Details;
      obj.Source = Source;
      obj.InnerResult = (Result)InnerResult?.DeepClone();
      return obj;
    }

    protected virtual void AppendToString(StringBuilder builder)
    {
      builder.AppendFormat("{0} (from {1}): {2}", resultValue, Source, Details);
    }
  }
}
