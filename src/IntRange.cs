/*
 * Holds a half-open integer range [Start, End) whose validity and membership rules come from the
 * shared Range helpers.
 */
using System;
using System.Linq;
using Privaren.Utilities;

public struct IntRange : IRange<int>, IEquatable<IntRange>
   {
   public IntRange( int start, int end )
      {
      Range.AssertIsValid( start, end );

      Start = start;
      End = end;
      // End is excluded, so IntRange(2, 5) covers 2, 3 and 4 and Count is 3, while equal bounds
      // give an empty range.
      Count = end - start;
      }

   public int Start { get; private set; }
   public int End { get; private set; }
   public int Count { get; private set; }

   public bool Equals( IntRange other )
      {
      return Range.AreEqual<IntRange, int>( this, other );
      }

   public void ForEachInRange( Action<int> action )
      {
      for ( var t = Start; t < End; ++t )
         {
         action( t );
         }
      }

   public void ForEachInRangeExcept( IntRange blacklist, Action<int> action )
      {
      for ( var t = Start; t < End; ++t )
         {
         // Contains uses the same half-open test, so only values in [blacklist.Start,
         // blacklist.End) are skipped.
         if ( !blacklist.Contains( t ) ) action( t );
         }
      }
   }
