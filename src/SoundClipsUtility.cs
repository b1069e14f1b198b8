/*
 * Resolves sound clip ids to the paths of encoded .ogg files under the streaming assets folder. A
 * FileDictionary maps each id to a FileInfo holding a relative path. LoadPath appends .ogg to that
 * path and combines it with the EncodedAudio directory, and LoadPathFromId looks the id up and
 * returns the result.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SoundClipsUtility<TSoundClipId>
{
    private readonly FileDictionary files;
    private readonly string oggencDir;
    private readonly string oggencBin;

    public SoundClipsUtility(FileDictionary files, string oggencDir)
    {
        this.files = files;
        this.oggencDir = oggencDir;
        this.oggencBin = Path.Combine(oggencDir, "oggenc");
    }

    /// <summary>
    /// Returns path to sound clip.
    /// </summary>
    public string LoadPathFromId(TSoundClipId soundClip)
    {
        // Throws KeyNotFoundException when the id was never added.
        return files[soundClip].LoadPath();
    }

    /// <summary>
    /// Gives the associated file information
    /// </summary>
    public class FileInfo
    {
        private readonly string sourcePath;

        public FileInfo(string sourcePath, string relativePath, int quality = 1)
        {
            this.sourcePath = sourcePath;
            RelativePath = relativePath;
            Quality = quality;
        }

        public string RelativePath { get; private set; }
        private int Quality {set; get;}

        private string EncodedPath()
        {
            return RelativePath + ".ogg";
        }

        public static string LoadDirectory()
        {
            return Path.Combine(Application.streamingAssetsPath, "EncodedAudio");
        }

        /// <summary>
        /// For example, the relative path sfx/click gives
        /// streamingAssetsPath/EncodedAudio/sfx/click.ogg.
        /// </summary>
        public string LoadPath()
        {
            return Path.Combine(FileInfo.LoadDirectory(), EncodedPath());
        }
    }

    /// <summary>
    /// Forces use of source path
    /// </summary>
    public class FileDictionary : Dictionary<TSoundClipId, FileInfo>
    {
        private readonly string sourcePath;

        public FileDictionary(string sourcePath)
        {
            this.sourcePath = sourcePath;
        }

        /// <summary>
        /// These overloads hide the base Add, so they run only through a FileDictionary-typed
        /// reference. Each builds the FileInfo with this dictionary's source path, and a duplicate
        /// id throws as in Dictionary.
        /// </summary>
        public new void Add(TSoundClipId key, string relativePath)
        {
            base.Add(key, new FileInfo(sourcePath, relativePath));
        }

        public new void Add(TSoundClipId key, string relativePath, int quality)
        {
            base.Add(key, new FileInfo(sourcePath, relativePath, quality));
        }
    }
}
