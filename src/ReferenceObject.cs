/*
 * Loads a component prefab from Resources by Name on first access, and loads it again whenever the
 * cached reference is null.
 */
using UnityEngine;

public class ReferenceObject<T> where T : MonoBehaviour
{
	private T reference;

	public string Name { get; private set; }

	public T Reference
	{
		get
		{
			if (reference == null)
			{
				reference = Resources.Load<T>(Name);
			}
			return reference;
		}
	}

	public ReferenceObject(string name)
	{
		Name = name;
	}
}
