using System.Threading;

namespace Privaren.Utilities
   {
   /// <summary>
   /// Single read, single write wrapper for structs.
   /// </summary>
   public class SRSWStructWrapper<T> where T : struct
      {
      private readonly T[] data = new T[3];
      volatile int latestWrite;
      /// <summary>
      /// -1 means no read has happened yet, so it blocks no slot.
      /// </summary>
      volatile int readIndex = -1;

      public SRSWStructWrapper( T initial = default( T ) )
         {
         data[0] = initial;
         }

      public T Value
         {
         get
            {
            //read latest update
            readIndex = latestWrite;
            return data[readIndex];
            }
         set
            {
            //Find an empty slot other than read and latest write
            for ( var i = 0; i < data.Length; ++i )
               {
               if ( i != latestWrite && i != readIndex )
                  {
                  data[i] = value;
                  // The barrier makes the slot contents visible before the new index is published,
                  // so a reader never sees the index ahead of the data.
                  Thread.MemoryBarrier();
                  latestWrite = i;
                  return;
                  }
               }
            }
         }

      /// <summary>
      /// Should only be called from the same thread as setter.
      /// </summary>
      public T ReadFromWriterThread()
         {
         // Safe only on the writer thread, where latestWrite cannot change underneath the call.
         return data[latestWrite];
         }
      }
   }
