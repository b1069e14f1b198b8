/*
 * Gallery image used as the profile picture. Dummy profiles go to account creation first.
 * Otherwise iOS uses the base gallery path and other platforms open the avatar upload web page. A
 * picked image is cropped to a centered square, encoded as PNG and posted as multipart data.
 */
using UnityEngine;
using System;
using System.IO;
using BestHTTP;

public class NativeProfileImage : NativeGalleryImage
{
    private static Action<ApiResponse> sm_completion;

    // Ends with no trailing slash.
    const string ProfilePictureResource = "/users/form/profile/picture";
    const string ProfilePictureKey = "profile_picture";
    const string PngFileExtension = ".png";

    public override void GetGalleryImage()
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            Analytics.EditParentAccountInfo("Edit Profile Picture");
            // Passes this method as the follow-up, so picking can start again after the account is
            // created.
            AuthSignUpMenuBase<CreateAccountMenuPage>.Show(GetGalleryImage);
        }
        else
        {
            if (PlatformDefines.IOS)
            {
                base.GetGalleryImage();
            }
            else
            {
                OpenProfilePages();
            }
        }
    }

    private void OpenProfilePages()
    {
        AccountWebPage.Open(AccountWebPage.PageType.UploadAvatar, null);
    }

    protected static Texture2D CropToSquare(Texture2D tex)
    {
        bool wide = tex.width > tex.height;
        int widthOfSquare = wide ? tex.height : tex.width;
        // Example: 800x600 is wide, so the square is 600, xOffset is (800-600)*0.5=100 and yOffset
        // is 0.
        int xOffset = wide ? (int)((tex.width - widthOfSquare) * 0.5f) : 0;
        int yOffset = wide ? 0 : (int)((tex.height - widthOfSquare) * 0.5f);
        Color[] pixels = tex.GetPixels(xOffset, yOffset, widthOfSquare, widthOfSquare);
        // RGB24 has no alpha channel, so transparency is dropped from the cropped copy.
        tex = new Texture2D(widthOfSquare, widthOfSquare, TextureFormat.RGB24, false);
        tex.SetPixels(pixels);
        tex.Apply();
        return tex;
    }

    protected override void SetTexture(Texture2D tex, string path)
    {
        texture = tex = CropToSquare(tex);

        // PNG supports alpha channels.
        byte[] bytes = tex.EncodeToPNG();
        // The picked file's name is kept and its extension is replaced with .png to match the
        // encoded bytes.
        string filenameNoExt = Path.GetFileNameWithoutExtension(path);
        string filenameWithExt = filenameNoExt + PngFileExtension;
        PostProfilePicture(bytes, filenameWithExt);
    }

    private static void PostProfilePicture(byte[] bytes, string filename)
    {
        var http = new ApiRequest(ProfilePictureResource, HTTPMethods.Post, null, true);
        http.AddMultipartData(ProfilePictureKey, bytes, filename);
        http.Execute(result =>
        {
            // Only a successful upload notifies the profile manager; a failed one is ignored here.
            if (result.IsSuccess)
            {
                SingletonBehaviour<ProfileManager>.Instance.NotifyProfileImageUpdate();
            }
        });
    }
}
