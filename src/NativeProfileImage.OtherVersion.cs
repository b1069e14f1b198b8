/*
 * Handles picking and uploading a profile picture. GetGalleryImage routes the request: dummy
 * profiles go to account sign-up first, iOS uses the base gallery pick, and other platforms open
 * the avatar upload page. When SetTexture receives a loaded texture, it is cropped to a centered
 * square and shown, then encoded as PNG and posted as a form file upload. A successful upload
 * triggers a refresh of the user info from the server.
 */
using System;
using System.IO;
using BestHTTP;
using UnityEngine;

public class NativeProfileImage : NativeGalleryImage
{
	private const string ProfilePictureResource = "/users/form/profile/picture";
	private const string ProfilePictureKey = "profile_picture";
	private const string PngFileExtension = ".png";

	private static Action<RequestResult> OnUploadCompletedCallback;


	public override void GetGalleryImage()
	{
		if (LegacySingleton<UserProfile>.Instance.IsDummyProfile)
		{
			Analytics.TrackViewOpened("Edit Profile Picture");
			AuthSignUpMenuBase<CreateAccountMenuPage>.Show(GetGalleryImage);
		}
		else if (PlatformDefines.IOS)
		{
			base.GetGalleryImage();
		}
		else
		{
			OpenProfilePages();
		}
	}

	private void OpenProfilePages()
	{
		PageNavigationController.FlowToPage(PageNavigationController.PageType.UploadAvatar, null, false);
	}

	protected static Texture2D CropToSquare(Texture2D tex)
	{
		// For 800x600 the texture is wide, so the square is 600 and 100 columns are skipped on the
		// left; an odd excess such as 201 truncates to 100, trimming the extra column on the
		// right. The new RGB24 texture keeps no alpha, and Apply is needed before the pixels are
		// used.
		bool isWide = tex.width > tex.height;
		int minDimension = isWide ? tex.height : tex.width;
		int excessPixelsHorizontal = isWide ? (int)(0.5f * (tex.width - minDimension)) : 0;
		int excessPixelsVertical = isWide ? 0 : (int)(0.5f * (tex.height - minDimension));
		Color[] newPixels = tex.GetPixels(excessPixelsHorizontal, excessPixelsVertical, minDimension, minDimension);
		tex = new Texture2D(minDimension, minDimension, TextureFormat.RGB24, false);
		tex.SetPixels(newPixels);
		tex.Apply();
		return tex;
	}

	protected override void SetTexture(Texture2D texture, string path)
	{
		base.texture = CropToSquare(texture);
		byte[] byteData = base.texture.EncodeToPNG();
		// Only the base name of the source path is kept, with the extension swapped to match the
		// PNG bytes, so "photo.jpg" is sent as "photo.png".
		string name = System.IO.Path.GetFileNameWithoutExtension(path) + PngFileExtension;
		PostProfilePicture(byteData, name);
	}

	/// <summary>
	/// Uploads the profile picture.
	/// </summary>
	private static void PostProfilePicture(byte[] bytes, string fileName)
	{
		FormRequest request = new FormRequest(ProfilePictureResource, HTTPMethods.Post, null, true);
		request.AddFile(ProfilePictureKey, bytes, fileName);
		request.Execute((result) => 
		{
			// Refresh user info after a successful upload
			if (result.IsSuccess)
			{
				LegacySingleton<UserProfile>.Instance.RequestUserInfoFromServer();
			}
		});
	}
}
