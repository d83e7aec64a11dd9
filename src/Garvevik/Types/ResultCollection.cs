/*
 * Holds an ordered list of results and answers whether any, none or all of them succeeded. Filter
 * builds a new collection of the results whose Source, and in some overloads also whose inner
 * result's Source, is among the given sources. FilterOut builds a new collection without the
 * matching results. The single-source overloads wrap their arguments in one-element lists and
 * delegate to the collection overloads. Filtering leaves this collection unchanged, and the new
 * collections hold the same Result instances. An extension method prints the collection one result
 * per line.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ProtoBuf;

namespace Garvevik.Types
{
  /// <summary>
  /// No field carries a ProtoMember; protobuf-net writes the collection as a list of its results.
  /// </summary>
  [ProtoContract]
  public class ResultCollection : IEnumerable<Result>, IEnumerable, ICollection<Result>
  {
    /// <summary>
    /// Insertion order is kept and becomes the index shown by ToString. Add performs no checks, so
    /// null or duplicate entries are stored as given.
    /// </summary>
    private List<Result> results = new List<Result>();

    public ResultCollection()
    {
    }

    public ResultCollection(Result result) : this()
    {
      results.Add(result);
    }

    public int Count => results.Count;

    public bool IsReadOnly => false;

    public void Add(Result result)
    {
      results.Add(result);
    }

    public void AddRange(IEnumerable<Result> collection)
    {
      results.AddRange(collection);
    }

    public void Clear()
    {
      results.Clear();
    }

    public bool Contains(Result item)
    {
      // List equality goes through Result.Equals, so a different instance with the same value,
      // source, details and inner chain counts as a match. Remove drops only the first such match.
      return results.Contains(item);
    }

    public void CopyTo(Result[] array, int arrayIndex)
    {
      results.CopyTo(array, arrayIndex);
    }

    public bool Remove(Result item)
    {
      return results.Remove(item);
    }

    /// <summary>
    /// An empty collection counts as having a success here, while IsFailurePresent returns false
    /// for it.
    /// </summary>
    public bool IsSuccessPresent()
    {
      if (results.Count == 0)
      {
        return true;
      }
      foreach (Result result in results)
      {
        if (result.IsSuccess)
        {
          return true;
        }
      }
      return false;
    }

    public bool IsFailurePresent()
    {
      foreach (Result result in results)
      {
        if (!result.IsSuccess)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Both this and IsTotalFailure return true for an empty collection, because neither loop finds
    /// a counterexample.
    /// </summary>
    public bool IsCompleteSuccess()
    {
      foreach (Result result in results)
      {
        if (!result.IsSuccess)
        {
          return false;
        }
      }
      return true;
    }

    public bool IsTotalFailure()
    {
      foreach (Result result in results)
      {
        if (result.IsSuccess)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// An empty collection prints "No result", and an all-success one prints just "Success".
    /// Otherwise every entry is printed, each prefixed by its zero-based index.
    /// </summary>
    public override string ToString()
    {
      if (results.Count > 0)
      {
        if (IsCompleteSuccess())
        {
          return "Success";
        }
        StringBuilder builder = new StringBuilder();
        for (int index = 0; index < results.Count; ++index)
        {
          builder.AppendFormat("{0}: {1}", index, results[index].ToString());
        }
        return builder.ToString();
      }
      return "No result";
    }

    public IEnumerator<Result> GetEnumerator()
    {
      return results.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return ((IEnumerable) results).GetEnumerator();
    }

    public ResultCollection Filter(ResultSource source)
    {
      var sourceFilter = new List<ResultSource>();
      sourceFilter.Add(source);
      return Filter(sourceFilter);
    }

    public ResultCollection Filter(ICollection<ResultSource> source)
    {
      ResultCollection results = new ResultCollection();
      // A null or empty filter returns an empty collection, whereas FilterOut with a null filter
      // keeps every result.
      if (source == null || source.Count == 0)
      {
        return results;
      }
      foreach (Result result in this.results)
      {
        if (source.Contains(result.Source))
        {
          results.Add(result);
        }
      }
      return results;
    }

    public ResultCollection Filter(ResultSource sourceFilter, ResultSource innerSourceFilter)
    {
      var sourcefilter = new List<ResultSource>();
      sourcefilter.Add(sourceFilter);
      var innersourcefilter = new List<ResultSource>();
      innersourcefilter.Add(innerSourceFilter);
      return Filter(sourcefilter, innersourcefilter);
    }

    public ResultCollection Filter(ICollection<ResultSource> sourceFilter, ICollection<ResultSource> innerSourceFilter)
    {
      var results = new ResultCollection();
      if ((sourceFilter == null) || (sourceFilter.Count == 0) || innerSourceFilter == null || 
          innerSourceFilter.Count == 0)
      {
        return results;
      }

      foreach (var result in this.results)
      {
        // Results without an inner result never match, even if their own Source is listed.
        if (sourceFilter.Contains(result.Source) && result.InnerResult != null && innerSourceFilter.Contains(result.InnerResult.Source))
        {
          results.Add(result);
        }
      }
      return results;
    }



    public ResultCollection FilterOut(ResultSource filter)
    {
      var innerfilter = new List<ResultSource>();
      innerfilter.Add(filter);
      return FilterOut(innerfilter);
    }

    public ResultCollection FilterOut(ICollection<ResultSource> filter)
    {
      var results = new ResultCollection();
      foreach (var result in this.results)
      {
        // A null filter keeps everything.
        if (filter == null || !filter.Contains(result.Source))
        {
          results.Add(result);
        }
      }
      return results;
    }

    public ResultCollection FilterOut(ResultSource sourceFilter, ResultSource innerSourceFilter)
    {
      var sourcefilter = new List<ResultSource>();
      sourcefilter.Add(sourceFilter);
      var innersourcefilter = new List<ResultSource>();
      innersourcefilter.Add(innerSourceFilter);
      return FilterOut(sourcefilter, innersourcefilter);
    }

    public ResultCollection FilterOut(ICollection<ResultSource> sourceFilter, ICollection<ResultSource> innerSourceFilter)
    {
      var results = new ResultCollection();
      foreach (var result in this.results)
      {
        // A result is dropped only when its Source is in sourceFilter, innerSourceFilter is
        // non-null, and either it has no inner result or the inner Source is listed. For example,
        // with filters {A} and {B}: source A with inner B is dropped, source A with no inner
        // result is dropped, source A with inner C is kept, and source C is kept.
        if (!(sourceFilter != null && sourceFilter.Contains(result.Source) && innerSourceFilter != null) || 
            (result.InnerResult != null && !(innerSourceFilter.Contains(result.InnerResult.Source))))
        {
          results.Add(result);
        }
      }
      return results;
    }

  }

  public static class ResultCollectionExtension
  {

    public static string ToFormattedString(this ResultCollection results)
    {
      StringBuilder sb = new StringBuilder();
      foreach (var result in results)
      {
        sb.AppendLine(result.ToString());
      }
      // TrimEnd removes any trailing carriage-return or line-feed characters, not just the final
      // line break. An empty collection yields an empty string.
      return sb.ToString().TrimEnd(Environment.NewLine.ToCharArray());
    }
  }
}
