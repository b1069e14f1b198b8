/*
 * RawImage that downloads its texture from a URL and marks its layout dirty after a load and on
 * each resolution change. The handle of the latest download is stored in one field and passed to
 * SafeDispose when the component is destroyed.
 */
using System;
using BestHTTP;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Networking;

public class ResponsiveCover : RawImage
{
	private static readonly YLog Log = new YLog("Responsive Cover");

	private string loadedImageUrl;

	private IDisposable downloadHandle;

	public virtual void Populate(string imageUrl, Action<bool> onImageLoaded = null)
	{
		// A URL equal to the last one that loaded reports success at once, with no download.
		if (imageUrl == loadedImageUrl)
		{
			onImageLoaded?.Invoke(obj: true);
			return;
		}
		Disposable.SafeAssign(ref downloadHandle, HTTP.DownloadImage(new Uri(imageUrl)).Subscribe(delegate(Texture2D tex)
		{
			// Skips the update if the component was destroyed while the download ran.
			if (!(this == null))
			{
				texture = tex;
				loadedImageUrl = imageUrl;
				this.SetLayoutAllDirty();
				onImageLoaded?.Invoke(this != null);
			}
		}, delegate(Exception e)
		{
			Log.Warning("An error ocurred while downloading the image '{0}': {1}", imageUrl, e.Message);
		}));
	}

	protected override void Awake()
	{
		base.Awake();
		ScreenInfo.ResolutionChanged.DeferWhileDisabled(this).Subscribe(delegate
		{
			this.SetLayoutAllDirty();
		}).AddTo(this);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		Disposable.SafeDispose(ref downloadHandle);
	}
}
