/*
 * Wraps a value-type array behind a read-only struct, created by taking over, copying or
 * materializing an array; equality is by array identity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Container class to wrap C# arrays to be readonly.
/// </summary>
public struct ReadonlyArray<T> : IEnumerable<T> where T : struct
  {
  #region Fields

  private readonly T[] data;

  #endregion


  #region Creation

  internal ReadonlyArray( T[] data )
     {
     this.data = data;
     }
  #endregion


  #region Properties

  /// <summary>
  /// A default-constructed wrapper has a null array and reports length 0.
  /// </summary>
  public int Length { get { return data?.Length ?? 0; } }

  public T this[int index]
     {
     get { return data[index]; }
     }
  #endregion

  #region Operator overloads
  public static bool operator ==( ReadonlyArray<T> a, ReadonlyArray<T> b )
     {
     // Two wrappers are equal only when they share the same array instance, so equal contents in
     // different arrays compare unequal.
     return ReferenceEquals( a.data, b.data );
     }

  public static bool operator !=( ReadonlyArray<T> a, ReadonlyArray<T> b )
     {
     return !( a == b );
     }

  public override bool Equals( object obj )
     {
     return obj is ReadonlyArray<T> && ( this == (ReadonlyArray<T>)obj );
     }

  public override int GetHashCode()
     {
     return data != null ? data.GetHashCode() : 0;
     }

  public IEnumerator<T> GetEnumerator()
     {
     return ( (IEnumerable<T>)data ).GetEnumerator();
     }

  IEnumerator IEnumerable.GetEnumerator()
     {
     return data.GetEnumerator();
     }

  #endregion Operator overloads

  public T[] ToArray()
     {
     var newData = new T[Length];
     // Returns a fresh copy so callers can modify it without affecting the wrapped data.
     System.Array.Copy( data, newData, Length );
     return newData;
     }

  public int BinarySearch( T val )
     {
     // Array.BinarySearch requires sorted contents; on a miss it returns the bitwise complement of
     // the insertion point.
     return System.Array.BinarySearch( data, val );
     }
  }

/// <summary>
/// Extension methods for ReadonlyArray.
/// </summary>
public static class ReadonlyArray
  {
  public static ReadonlyArray<T> Move<T>( ref T[] data ) where T : struct
     {
     if ( data == null ) throw new System.ArgumentNullException( "data" );
     var result = new ReadonlyArray<T>( data );
     // Nulling the caller's reference hands over ownership without copying, so the wrapped array
     // can no longer be changed through that variable.
     data = null;
     return result;
     }

  public static ReadonlyArray<T> Clone<T>( T[] data ) where T : struct
     {
     // Copies the elements so later writes to the source array do not show through.
     var newData = new T[data.Length];
     System.Array.Copy( data, newData, data.Length );
     return new ReadonlyArray<T>( newData );
     }

  public static ReadonlyArray<T> ToReadonlyArray<T>( this IEnumerable<T> data ) where T : struct
     {
     return new ReadonlyArray<T>( data.ToArray() );
     }
  }
