/*
 * Generic helpers for half-open ranges over comparable values: validity checks, membership,
 * equality, union and intersection, with range construction and min/max supplied by an Operations
 * object because T has no arithmetic of its own.
 */
using System;
using System.Linq;

namespace Privaren.Utilities
   {
   public static class Range
      {
      public static bool Contains<TRange, T>( this TRange range, T val )
      where TRange : IRange<T>
      where T : IComparable<T>
         {
         // Start is included and End excluded, so for [0, 5) the value 5 is not contained.
         return val.CompareTo( range.Start ) >= 0 && val.CompareTo( range.End ) < 0;
         }


      public static void AssertIsValid<T>( T start, T end ) where T : IComparable<T>
         {
         if ( IsInvalid( start, end ) ) throw new ArgumentException(
            string.Format( "Invalid range [{0}, {1}]", start, end ) );
         }

      static bool IsInvalid<T>( T start, T end ) where T : IComparable<T>
         {
         // Only a start after the end is invalid; equal bounds are a valid empty range.
         return start.CompareTo( end ) > 0;
         }

      static bool DefinesEmpty<T>( T start, T end ) where T : IComparable<T>
         {
         return start.CompareTo( end ) == 0;
         }

      public static bool AreEqual<TRange, T>( TRange thisRange, TRange thatRange )
      where TRange : IRange<T>
      where T : IEquatable<T>
         {
         // Compares bounds with Equals only, so two empty ranges at different positions are
         // unequal.
         return thisRange.Start.Equals( thatRange.Start ) &&
               thisRange.End.Equals( thatRange.End );
         }


      public static TRange Union<TRange, T>( TRange thisRange, TRange thatRange,
                                             bool isStrict,
                                             Operations<TRange, T> ops )
      where TRange : IRange<T>
      where T : IComparable<T>
         {
         // In strict mode the ranges must overlap or share an end: [0, 5) and [5, 8) pass because
         // 5 lies in the second range, while [0, 3) and [5, 8) throw.
         if ( isStrict &&
             !thatRange.Contains( thisRange.End ) &&
             !thisRange.Contains( thatRange.End ) &&
             thisRange.End.CompareTo( thatRange.End ) != 0 )
            {
            throw new ArgumentOutOfRangeException(
               string.Format( "Trying to take union of ranges that don't 'touch' each other: {0} and {1}",
                              thisRange, thatRange ) );
            }

         // The result spans from the smaller start to the larger end, bridging any gap when not
         // strict.
         return ops.Construct(
            ops.Min( thisRange.Start, thatRange.Start ),
            ops.Max( thisRange.End, thatRange.End ) );
         }


      public static TRange? Intersection<TRange, T>( TRange thisRange, TRange thatRange,
                                                     bool isClosedRange,
                                                     Operations<TRange, T> ops )
      where TRange : struct, IRange<T>
      where T : IComparable<T>
         {
         var maxStart = ops.Max( thisRange.Start, thatRange.Start );
         var minEnd = ops.Min( thisRange.End, thatRange.End );

         // [0, 3) with [5, 8) gives start 5 after end 3 and returns null; [0, 5) with [5, 8) gives
         // [5, 5), which is returned only when isClosedRange is set.
         if ( IsInvalid( maxStart, minEnd ) ||
             ( !isClosedRange && DefinesEmpty( maxStart, minEnd ) ) )
            {
            return null;
            }

         return ops.Construct( maxStart, minEnd );
         }


      /// <summary>
      /// Bundles the type-specific functions that the generic range algorithms call.
      /// </summary>
      public class Operations<TRange, T> where TRange : IRange<T>
         {
         public readonly Func<T, T, TRange> Construct;
         public readonly Func<T, T, T> Min;
         public readonly Func<T, T, T> Max;
         public readonly Func<T, T, T> Add;
         public readonly Func<T, T, T> Subtract;

         public Operations( Func<T, T, TRange> Construct, Func<T, T, T> Min, Func<T, T, T> Max, Func<T, T, T> Add, Func<T, T, T> Subtract )
            {
            this.Construct = Construct;
            this.Min = Min;
            this.Max = Max;
            this.Add = Add;
            this.Subtract = Subtract;
            }
         }
      }
   }
