using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

/// <summary>
/// Combines several progress objects into one.
/// 
/// To use this class:
///
///  1. Create the object via the constructor with a report callback, the weights of the parts and a combine function.
///  
///  2. Use the indexer of the object to retrieve an individual progress for a part and report to it.
///  
///  3. Continue with indexers until all parts are covered.
/// </summary>
/// <typeparam name="K"> Type of the keys identifying the parts </typeparam>
/// <typeparam name="V"> Type of the value to be combined </typeparam>
public class CombinedProgress<K, V>
   {
   /// <summary>
   /// Each part has its own Progress object, and its callback runs on the synchronization context
   /// current when the object was created.
   /// </summary>
   readonly Action<V> report;
   readonly IDictionary<K, float> normalizedWeights = new Dictionary<K, float>();
   readonly Func<V, V, float, V> combine;
   readonly IDictionary<K, V> values = new Dictionary<K, V>();

   readonly IDictionary<K, IProgress<V>> individualProgresses;

   /// <param name="report"> Called whenever overall combined progress has been updated </param>
   /// <param name="weights"> Dictionary of keys and relative proportions of their contribution to total progress not yet normalized to [0,1] </param>
   /// <param name="combine">
   /// Called whenever any of the subprogresses has been changed by their client. 
   /// Best to compute a disjoint progress based on result parameter and return modified value.
   /// The seed/initial value of arguments is default(V) so for normalized progress ratios
   /// it is best to simply return a combined value (normalized with the weight):
   ///
   /// (soFar, thisTurn, weight) => soFar + weight*thisTurn
   /// </param>
   public CombinedProgress( Action<V> report, IDictionary<K, float> weights, Func<V, V, float, V> combine )
      {
      this.report = report;
      this.combine = combine;

      // Weights are scaled to sum to 1: weights 1 and 3 become 0.25 and 0.75. A total of zero
      // gives infinite or NaN weights.
      NormalizeWeights( weights );

      // Keys are fixed at construction; the indexer throws for any key not in weights.
      individualProgresses = weights.Keys.ToDictionary( k => k, k => (IProgress<V>)new Progress<V>( v => Report( k, v ) ) );
      }

   IDictionary<K, float> NormalizeWeights( IDictionary<K, float> weights )
      {
      var sumOfWeights = 0.0f;
      foreach ( var weight in weights )
         {
         sumOfWeights += weight.Value;
         }

      foreach ( var weight in weights )
         {
         normalizedWeights[weight.Key] = weights[weight.Key] / sumOfWeights;
         }

      return normalizedWeights;
      }

   /// <summary> Retrieves progress object for a specific part </summary>
   public IProgress<V> this[K key] { get { return individualProgresses[key]; } }

   void Report( K key, V value )
      {
      // Only parts that have reported so far join the sum; a part that has never reported adds
      // nothing rather than counting as zero.
      values[key] = value;
      // The sum starts again from default(V) on every report: with weights 0.25 and 0.75 and
      // reports 1 and 0.5, the result is 0.25*1 + 0.75*0.5 = 0.625.
      var newValue = default( V );
      foreach ( var v in values )
         {
         newValue = combine( newValue, v.Value, normalizedWeights[v.Key] );
         }
      report( newValue );
      }
   }
