/*
 * Maps audio keys to .ogg files under the "EncodedAudio" folder in Unity's streaming assets, using
 * the FileMap that AudioAssets.Files supplies. PathFor looks up a key's AudioFile and joins the
 * base folder with its relative path plus ".ogg", and LoadClip passes that path to an AudioEngine.
 * Keys walks a folder tree and yields file names relative to the starting folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class StreamingAssets
{
	private static FileMap Files
	{
		get
		{
			return AudioAssets.Files;
		}
	}

	/// <summary>
	/// Yields file names in this folder first, then recurses into each subfolder, prefixing its
	/// results with the subfolder's name; for a.ogg plus x/b.ogg it yields "a.ogg" and then
	/// "x/b.ogg". A missing folder yields nothing.
	/// </summary>
	private static IEnumerable<string> Keys(string value, string path)
	{
			if (!Directory.Exists(path))
			{
				yield break;
			}
			string[] files = Directory.GetFiles(path);
			foreach (string entry in files)
			{
				string[] array = entry.Split(new char[2]
				{
					Path.DirectorySeparatorChar,
					Path.AltDirectorySeparatorChar
				});
				yield return array[array.Length - 1];
			}
			string[] directories = Directory.GetDirectories(path);
			string text = default(string);
			foreach (string entry2 in directories)
			{
				string[] array2 = entry2.Split(new char[2]
				{
					Path.DirectorySeparatorChar,
					Path.AltDirectorySeparatorChar
				});
				text = array2[array2.Length - 1];
				IEnumerator<string> enumerator2 = Keys(value + "/" + text, entry2).GetEnumerator();
				while (enumerator2.MoveNext())
				{
					string text2 = enumerator2.Current;
					yield return text + "/" + text2;
				}
			}
	}

	public static string PathFor(AudioAssets.Key file)
	{
		// The Dictionary indexer throws KeyNotFoundException for a key that was never added to the
		// map.
		return Files[file].AbsolutePath();
	}

	public static NativeAudioClip LoadClip(this AudioEngine ae, AudioAssets.Key file)
	{
		return ae.LoadClip(PathFor(file));
	}

	public class AudioFile
	{
		/// <summary>
		/// Quality defaults to 1 and is only stored here.
		/// </summary>
		public AudioFile(string relativePath, int quality = 1)
		{
			RelativePath = relativePath;
			Quality = quality;
		}

		public string RelativePath
		{
			get;
			private set;
		}

		public int Quality
		{
			get;
			private set;
		}

		private string FileName()
		{
			// RelativePath is kept without an extension, so "drums/kick" resolves to
			// "drums/kick.ogg".
			return RelativePath + ".ogg";
		}

		public static string BasePath()
		{
			return Path.Combine(Application.streamingAssetsPath, "EncodedAudio");
		}

		public string AbsolutePath()
		{
			return Path.Combine(BasePath(), FileName());
		}

		public bool Exists()
		{
			return File.Exists(AbsolutePath());
		}
	}

	public class FileMap : Dictionary<AudioAssets.Key, AudioFile>
	{
		/// <summary>
		/// Dictionary.Add throws ArgumentException when the key is already mapped.
		/// </summary>
		public void AddFile(AudioAssets.Key key, string relativePath)
		{
			Add(key, new AudioFile(relativePath, 1));
		}

		public void AddFile(AudioAssets.Key key, string relativePath, int quality)
		{
			Add(key, new AudioFile(relativePath, quality));
		}
	}
}
