/*
 * Provides thread-synced values for structs: a writer sets values through a single-reader
 * single-writer buffer, and a reader pops the latest one at most once per frame number.
 */
using UnityEngine;

public abstract class UnityThreadValue<T> : UnityThreadSynced<T>
   {
   public abstract void SetValue( T value );

   protected UnityThreadValue( int id )
      : base( id )
      {
      }

   /// <summary>
   /// Struct values hold no resources, so there is nothing to release.
   /// </summary>
   protected override void FreeValue( T value )
      {
      }
   }

public class ValueTypeUnityThreadValue<T> : UnityThreadValue<T> where T : struct
   {
   #region Construction
   readonly Privaren.Utilities.SRSWStructWrapper<T> valueWrapper;

   internal ValueTypeUnityThreadValue( T value, int id )
      : base( id )
      {
      valueWrapper = new Privaren.Utilities.SRSWStructWrapper<T>( value );
      }
   #endregion


   #region Implementation

   public override void SetValue( T value )
      {
      valueWrapper.Value = value;
      dataChanged = true;
      }

   protected override bool PopValue( out T value, int forFrame )
      {
      // Returns false until a value has been set, and again on a second call with the same frame
      // number; each new frame number returns the latest value.
      if ( !dataChanged || previousFrameCounter == forFrame )
         {
         value = default( T );
         return false;
         }

      value = valueWrapper.Value;
      previousFrameCounter = forFrame;
      return true;
      }


   /// <summary>
   /// Signals if any value has been set since the last read.
   /// </summary>
   volatile bool dataChanged;
   int previousFrameCounter;
   #endregion
   }
