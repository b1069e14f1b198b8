/*
 * Static helpers for components and GameObject lists: adding a component only when it is missing,
 * spawning N copies of a template under the template's own parent, and bulk setting active state,
 * scale, parent and spaced positions. It also collects one component from each object, copies a
 * position across parents, and runs a coroutine that tweens a float. CreateNCopies builds on
 * InstantiateAndPrepare, so each copy starts with unit scale and zero local position.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public static class ComponentExtensions
{
	//For setting things non destructively we can use two functions
	public static void AddComponentIfDoesNotExist<T> (GameObject gameObject, ref T comp) where T : MonoBehaviour
	{
		//If the component doesn't exist then add, otherwise do nothing
		if(comp == null)
			comp = gameObject.AddComponent<T>();
	}
	
	public static T AddComponentIfDoesNotExist<T> (GameObject gameObject) where T : Behaviour
	{
		// Reuses a component already on gameObject, so repeated calls never stack a second T.
		T comp = gameObject.GetComponent<T>();
		//If the component doesn't exist then add, otherwise do nothing
		if(comp == null)
			comp = gameObject.AddComponent<T>();
		return comp;
	}
	
	
	public static GameObject CreateGameObjectWithComponent<T>(Transform parent = null) where T : MonoBehaviour
	{
		Type type = typeof(T);
		// The object is named after T's type name and is created with T already attached.
		GameObject gameObject = new GameObject(type.ToString(), type);
		// Assigning parent keeps the world position; with the default null parent the object stays
		// at the scene root.
		gameObject.transform.parent = parent;
		return gameObject;
	}

	public static void SetActive(IList<GameObject> objs, bool state)
	{
		for(int i = 0, count = objs.Count; i != count; i++)
			objs[i].SetActive(state);
	}

	public static void SetScale(IList<GameObject> objs, Vector3 scale)
	{
		for(int i = 0, count = objs.Count; i != count; i++)
			objs[i].transform.localScale = scale;
	}

	public static void SetParent(IList<GameObject> objs, Transform parent)
	{
		for(int i = 0, count = objs.Count; i != count; i++)
			objs[i].transform.parent = parent;
	}

	public static void CreateNCopies(ref GameObject[] objs, GameObject substance, int number, bool startState = false, bool destroySubstance = false)
	{
		// Any array already held in objs is replaced, not destroyed, and its objects are left as
		// they were.
		objs = new GameObject[number];
		for(int i = 0; i < number; i++)
		{
			// Copies are made under the template's own parent, so substance must have a parent.
			objs[i] = substance.transform.parent.InstantiateAndPrepare(substance);
			objs[i].SetActive(startState);
		}
		//Hide the original
		substance.SetActive(destroySubstance);
	}

	public static void DestroyComponents(IList<GameObject> objs)
	{
		if(objs == null)
			return;
		
		for(int i = 0, count = objs.Count; i < count; i++)
		{
			UnityEngine.Object.Destroy(objs[i]);
			// Slots are nulled so the caller's list stops referencing the destroyed objects, since
			// Destroy only takes effect at the end of the frame.
			objs[i] = null;
		}
	}

	public static void ResetTransform(Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;
	}

	public static void SetPositions(IList<GameObject> objs, Vector3 spaceBetween, Vector3 start)
	{
		for(int i = 0, count = objs.Count; i != count; i++)
		{
			objs[i].transform.localPosition = start;
			// Each object sits one spaceBetween further than the last: start (0,0,0) with step
			// (1,0,0) puts three objects at x = 0, 1 and 2.
			start += spaceBetween;
		}
	}

	public static GameObject GetFirstWithState(IList<GameObject> objs, bool state = false)
	{
		// The test uses each object's own activeSelf, ignoring whether its parents are active;
		// null is returned when nothing matches.
		for(int i = 0, count = objs.Count; i != count; i++)
			if(objs[i].activeSelf == state)
				return objs[i];
		return null;
	}

	public static T[] GetComponentFromEach<T>(IList<GameObject> objs) where T : Component
	{
		if(objs == null)
			return null;

		int count = objs.Count;
		T[] components = new T[count];
		for(int i = 0; i < count; i++)
			components[i] = objs[i].GetComponent<T>();
		return components;
	}

	public static void CopyLocalPositionAndPreserveParent(Transform destination, Transform source)
	{
		Transform parentSave = destination.parent;
		// Reparenting keeps world position, so taking the source's local position in the source's
		// parent and then restoring the original parent leaves destination at the source's world
		// position.
		destination.parent = source.parent;
		destination.localPosition = source.localPosition;
		destination.parent = parentSave;
	}

	public static IEnumerator LoopFloat(float start, float end, float speed, Action<float> lambdaFn)
	{
		float current = 0.0f;
		while(current < 1.0f)
		{
			// Progress runs from 0 to 1 at speed per second of smoothed frame time, so speed 2
			// takes about half a second; the clamp makes the last call pass exactly end, and a
			// speed of zero or less never finishes.
			current += Time.smoothDeltaTime * speed;
			current = Mathf.Clamp(current, 0.0f, 1.0f);
			lambdaFn(Mathf.Lerp(start, end, current));
			yield return null;
		}
	}
}
