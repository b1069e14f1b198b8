/*
 * Publishes the current input type as an observable and takes gameplay overrides through an
 * observer.
 */
using UnityEngine;
using UniRx;


public interface IUserInputTypeProvider
{
	IObservable<UserInputType> InputType { get; }

	IObserver<UserInputType> GameplayOverride { get; }
}
