using Privaren.Utilities;

public static class UnityThreadValue
   {
   /// <summary>
   /// Creates a buffer for a specific value type.
   /// </summary>
   /// <param name="frameDataBufferIndex">
   /// This will be supplied to the getter and it must be the same for all buffers
   /// accessed in one frame.
   /// 
   /// Integer 0 is reserved for the non-streaming thread buffers. This means that you may
   /// use a null (zero) here to create a simple thread-safe buffer without complex streaming
   /// functionality.</param>
   public static UnityThreadValue<T> CreateForValueType<T>( T value, System.IConvertible frameDataBufferIndex = null ) where T : struct
      {
      // A null index becomes 0, the buffer id kept for plain buffers without frame streaming.
      return new ValueTypeUnityThreadValue<T>( value, (int)( frameDataBufferIndex ?? (object)0 ) );
      }
   }
