using UnityEngine;



/// <summary>

/// Provides placeholder textures.

/// </summary>

public class TextureHelper : SingletonBehaviour<TextureHelper>

{

	[SerializeField]

	private Texture2D[] smallPlaceholderTextures;

	

	[SerializeField]

	private Texture2D[] mediumPlaceholderTextures;



	/// <summary>
	/// One counter is shared by both sizes, e.g. Small, Medium, Small with three small textures
	/// returns small[0], medium[1], small[2].
	/// </summary>
	private int nextTextureIndex;



	protected virtual void Awake()

	{

		base.RegisterSingleton();

		Instance.nextTextureIndex = 0;

	}



	protected virtual void OnDestroy()

	{

		base.UnregisterSingleton();

	}



	/// <summary>

	/// Returns the "missing"-texture for a specific collection size.

	/// They rotate with every call, so textures should be stored.

	/// </summary>

	public Texture2D GetCollectionTexture(CollectionSize size)

	{

		switch (size)

		{

			case CollectionSize.Small:

				// An empty array throws on the modulo.
				return this.smallPlaceholderTextures[this.nextTextureIndex++ % this.smallPlaceholderTextures.Length];



			case CollectionSize.Medium:

				return this.mediumPlaceholderTextures[this.nextTextureIndex++ % this.mediumPlaceholderTextures.Length];

		}



		// Other sizes return null and leave the counter as it is.
		return null;

	}

}
