using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Stores preferences for the current player. The point of this class is to
///  A) Provide a pretty interface for accessing (i.e. setting/getting) PlayerPrefs
///  B) Allow for caching of PlayerPref values via an invalidation pattern.
///      The key may be composed of observed parts; whenever the key changes, the cached value is invalidated.
/// </summary>
public sealed class PlayerPref<T> : PlayerPref
  {
   #region Construction & Destruction

   /// <summary>
   /// Fixed key: the prefix alone names the stored value.
   /// </summary>
   public PlayerPref( string prefix, T defaultValue ) : this( prefix, defaultValue, null )
     {
     }

   /// <summary>
   /// The stored key is the prefix joined with "_" to the latest value of every key source; each
   /// key change drops the cached value.
   /// </summary>
   public PlayerPref( string prefix, T defaultValue, params IObservable<string>[] compositeKeySources ) : base( prefix, compositeKeySources )
     {
     this.defaultValue = defaultValue;
     }
   #endregion

   #region PlayerPref implementation / overrides
   /// <summary>
   /// Only marks the cache stale; the next read reloads from PlayerPrefs under the new key.
   /// </summary>
   protected override void ClearCachedValue()
     {
     initialized = false;
     }

   public static implicit operator T( PlayerPref<T> a )
     {
     return a.Value;
     }
   #endregion

   #region Fields
   /// <summary>
   /// The default value is returned if the playerpref key is not set.
   /// </summary>
   readonly T defaultValue;

   /// <summary>
   /// Whether or not the current PlayerPref value has been loaded from Unity's PlayerPrefs.
   /// </summary>
   bool initialized = false;

   /// <summary>
   /// Caches the value of the PlayerPref. 
   /// </summary>
   T value;   
   #endregion

   #region Properties
   /// <summary>
   /// Gets or sets the PlayerPref value.
   /// </summary>
   public T Value
     {
     get
       {
       if ( !initialized )
         {
         // A key with no stored entry yields the default value, and that default is cached without
         // being written.
         value = IsSet ? Get<T>( keyForValue ) : defaultValue;
         initialized = true;
         }

       return value;
       }
     set
       {
       // Writes go both to the cache and to PlayerPrefs under the current key, so a later read
       // needs no reload.
       initialized = true;
       this.value = value;
       Set( keyForValue, value, SaveAfterSet );
       }
     }
   #endregion
  }

/// <summary>
/// PlayerPref container class.
/// </summary>
public abstract class PlayerPref : IDisposable
  {
  #region Static fields
  /// <summary>
  /// List of all PlayerPrefs (not typed!).
  /// </summary>
  static readonly List<PlayerPref> allPlayerPrefs = new List<PlayerPref>();
  #endregion


  #region Creation and disposing
  IDisposable compositeKeySubscription;

  /// <summary>
  /// Dynamic key. May be set by an observable composite key source, for example. Always use this key internally.
  /// </summary>
  [System.Diagnostics.DebuggerBrowsable( System.Diagnostics.DebuggerBrowsableState.Never )]
  string currentKey;

  protected abstract void ClearCachedValue();

  /// <summary>
  /// Key sources must emit as soon as they are subscribed, because the key has to exist before the
  /// constructor returns.
  /// </summary>
  protected PlayerPref( string prefix, IObservable<string>[] compositeKeySources )
     {
     if ( compositeKeySources == null || compositeKeySources.Length == 0 )
       {
       keyForValue = prefix;
       }
     else
       {
       // Fixed prefix and additionally, an observed part for the key
       compositeKeySubscription =
         Observable.CombineLatest( compositeKeySources )
          .Select( keys =>
             {
             // The prefix is put first, so sources "eu" and "3" under prefix "vol" give the key
             // "vol_eu_3".
             keys.Insert( 0, prefix );
             return string.Join( "_", keys.ToArray() );
             } )
          .Subscribe( newKey =>
            {
            keyForValue = newKey;
            ClearCachedValue();
            } );

       // CombineLatest emits only once every source has produced a value; a source that has not
       // yet emitted leaves the key unset, and that is caught here.
       if ( keyForValue == null )
         {
         throw new InvalidOperationException(
            "All compositeKeySources passed to PlayerPref must publish on subscribe" );
         }
       }

     // Register the pref so that it may be monitored.
     allPlayerPrefs.Add( this );
     }

  protected string keyForValue
    {
    get { return currentKey; }
    private set { currentKey = value; }
    }

  /// <summary>
  /// Ends the key subscription and unregisters the pref; without it the static list keeps this
  /// instance alive.
  /// </summary>
  public void Dispose()
    {
    Disposable.SafeDispose( ref compositeKeySubscription );
    allPlayerPrefs.Remove( this );
    }
  #endregion

  #region Properties
  /// <summary>
  /// Whether or not to save the PlayerPrefs after each write of the Value.
  /// </summary>
  public bool SaveAfterSet { get; set; }

  /// <summary>
  /// Returns if the player prefs has been set.
  /// </summary>
  public bool IsSet
    {
    get { return PlayerPrefs.HasKey( keyForValue ); }
    }
  #endregion

  /// <summary>
  /// Deletes the stored value, so the pref reads its default again.
  /// </summary>
  public void Reset()
     {
     PlayerPrefs.DeleteKey( keyForValue );
     ClearCachedValue();
     }

  #region Change Unity PlayerPrefs
  /// <summary>
  /// Set a preference value with the given key in the Unity engine PlayerPrefs system .
  /// </summary>
  protected static void Set<T>( string key, T value, bool saveDontSave = false )
     {
     // Only bool, string, int, float and Resolution are stored; bools become 1 or 0.
     if ( typeof( T ) == typeof( bool ) )
       {
       PlayerPrefs.SetInt( key, As<bool>( value ) ? 1 : 0 );
       }
     else if ( typeof( T ) == typeof( string ) )
       {
       // A null string is stored as empty, so it reads back as empty, not null.
       PlayerPrefs.SetString( key, As<string>( value ) ?? string.Empty );
       }
     else if ( typeof( T ) == typeof( int ) )
       {
       PlayerPrefs.SetInt( key, As<int>( value ) );
       }
     else if ( typeof( T ) == typeof( float ) )
       {
       PlayerPrefs.SetFloat( key, As<float>( value ) );
       }
     else if ( typeof( T ) == typeof( Resolution ) )
       {
       var ar = As<Resolution>( value );
       // Stored as text such as "1920x1080", which Get parses back.
       PlayerPrefs.SetString( key, ar.width + "x" + ar.height );
       }
     else
       {
       // Any other type is only logged; nothing is written, though Save may still run.
       Debug.LogErrorFormat( "PlayerPrefs saving of type {0} is not supported", typeof( T ) );
       }

     if ( saveDontSave )
       {
       PlayerPrefs.Save();
       }
     }
  #endregion Change Unity PlayerPrefs

  #region Get Unity PlayerPrefs
  protected static T Get<T>( string key )
     {
     if ( typeof( T ) == typeof( bool ) )
       {
       var value = As<int>( PlayerPrefs.GetInt( key ) );
       // Only a stored 1 counts as true; any other int reads as false.
       return As<T>( value == 1 );
       }
     else if ( typeof( T ) == typeof( string ) )
       {
       return As<T>( PlayerPrefs.GetString( key ) );
       }
     else if ( typeof( T ) == typeof( int ) )
       {
       return As<T>( PlayerPrefs.GetInt( key ) );
       }
     else if ( typeof( T ) == typeof( float ) )
       {
       return As<T>( PlayerPrefs.GetFloat( key ) );
       }
     else if ( typeof( T ) == typeof( Resolution ) )
       {
       var text = PlayerPrefs.GetString( key );
       // Expects the "WxH" form from Set; text without an "x" or with non-numeric parts throws.
       var pos = text.IndexOf( "x" );
       var result = new Resolution
          {
          width = Convert.ToInt32( text.Substring( 0, pos ) ),
          height = Convert.ToInt32( text.Substring( pos + 1 ) )
          };
       return As<T>( result );
       }
     else
       {
       Debug.LogErrorFormat( "PlayerPrefs loading of type {0} is not supported", typeof( T ) );
       return default( T );
       }
     }


  /// <summary>
  /// Casting through Convert.ChangeType lets generic T be cast to and from concrete types without
  /// boxing casts failing.
  /// </summary>
  static U As<U>( object value )
     {
     return (U)Convert.ChangeType( value, typeof( U ) );
     }
   #endregion
   }
