/*
 * Singleton that hands out placeholder textures in rotation from the small or medium array, using
 * one shared counter; any other size returns null.
 */
using UnityEngine;
using Zenject;

public class TextureHelper : SingletonBehaviour<TextureHelper>
{
	[SerializeField]
	private Texture2D[] smallPlaceholderTextures;
	[SerializeField]
	private Texture2D[] mediumPlaceholderTextures;

	private int nextTextureIndex;

	protected virtual void Awake ()
	{
		this.RegisterSingleton ();

		Instance.nextTextureIndex = 0;
	}

	protected virtual void OnDestroy ()
	{
		this.UnregisterSingleton ();
	}

	public Texture2D GetCollectionTexture (ImageSize Size)
	{
		switch (Size) {
			case ImageSize.Small:
				// The counter advances across both sizes: with three small textures, calls for
				// Small, Medium and Small use indices 0, 1 and 2.
				return this.smallPlaceholderTextures [this.nextTextureIndex++ % this.smallPlaceholderTextures.Length];
			case ImageSize.Medium:
				return this.mediumPlaceholderTextures [this.nextTextureIndex++ % this.mediumPlaceholderTextures.Length];
			default:
				return null;
		}
	}
}
