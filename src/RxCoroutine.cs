/*
 * Turns a callback-style coroutine into an observable that emits its single result, by giving the
 * coroutine result and error callbacks wired to the observer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;

public static class RxCoroutine
   {
   #region Creation methods
      public static IObservable<TResult> Create<TResult>( Func<Action<TResult>, Action<Exception>, IEnumerator> coroutineStarter )
         {
         return Observable.FromCoroutine<TResult>(
            ( observer, token ) =>
               coroutineStarter(
                  result =>
                     {
                     observer.OnNext( result );
                     // Completion follows each result immediately, so subscribers see one value
                     // and then completion.
                     observer.OnCompleted();
                     },
                  error =>
                     {
                     observer.OnError( error );
                     } ) );
         }


      public static IObservable<TResult> Create<TResult>( Func<Action<TResult>, IEnumerator> coroutineStarter )
         {
         // The error callback is dropped, so such coroutines can only report a result.
         return Create<TResult>( ( res, err ) => coroutineStarter( res ) );
         }
   #endregion
   }
