using System;
using System.Collections.Generic;
using UniRx;

/// <summary>
/// Maintains a mapping between objects and data objects. Checks whether access is 
/// done from the main thread (mostly to avoid MonoBehaviour mess).
/// </summary>
public class ClientDataContainer
   {
   /// <summary>
   /// Object <-> data object pair.
   /// </summary>
   struct ClientDatum
      {
      public ClientDatum( object owner, object data )
         {
         Owner = owner;
         Data = data;
         }
      public readonly object Owner;
      public readonly object Data;
      }


   /// <summary>
   /// Entries are searched linearly, which suits a few entries per container.
   /// </summary>
   public ClientDataContainer( bool checkMainThread, int expectedCapacity = 0 )
      {
      clientData = new List<ClientDatum>( expectedCapacity );

      this.checkMainThread = checkMainThread;
      }

   /// <summary>
   /// Sets data for the exercise event. You can have a an object of any kind with a certain type of data. 
   /// Mostly meant to be used with MonoBehaviour.
   /// </summary>
   public void Set<T>( object owner, T data, bool force = false ) where T : class
      {
      var existingIndex = FindDatumIndex<T>( owner );
      if ( existingIndex != null )
         {
         if ( !force )
            {
            throw new InvalidOperationException( "Trying to overwrite ExerciseEvent client data " + typeof( T ) );
            }
         else
            {
            clientData[existingIndex.Value] = new ClientDatum( owner, data );
            }
         }
      else
         {
         clientData.Add( new ClientDatum( owner, data ) );
         }
      }

   public T Get<T>( object owner ) where T : class
      {
      var existingIndex = FindDatumIndex<T>( owner );
      // Returns null when the owner has no datum of type T.
      return existingIndex != null ? clientData[existingIndex.Value].Data as T : default( T );
      }

   /// <summary>
   /// Removes the owner's datum of type T and returns it, or null if there was none.
   /// </summary>
   public T Clear<T>( object owner ) where T : class
      {
      var existingIndex = FindDatumIndex<T>( owner );

      if ( existingIndex != null )
         {
         var result = clientData[existingIndex.Value];
         clientData.RemoveAt( existingIndex.Value );
         return result.Data as T;
         }

      return null;
      }


   int? FindDatumIndex<T>( object owner )
      {
      // With checking on, every access, reads included, throws off the main thread.
      if ( checkMainThread && !MainThreadDispatcher.IsInMainThread ) throw new InvalidOperationException( "Trying to access ClientDataContainer from non-main thread" );

      for ( var i = 0; i < clientData.Count; ++i )
         {
         var cd = clientData[i];
         // Owners are matched by reference. Data is matched with "is", so a request for a base
         // type also finds data of a derived type.
         if ( cd.Owner == owner && cd.Data is T ) return i;
         }

      return null;
      }

   readonly List<ClientDatum> clientData;
   readonly bool checkMainThread;
   }
