/*
 * Keeps an XML index of cached files on disk, where each entry is known by its etag and points to
 * a data file in the storage cache folder named from that etag. The static constructor loads the
 * index once, and falls back to an empty collection when the file is missing or unreadable.
 * ClearAll deletes the index file, every listed data file and the in-memory entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public static class FileCacheStore {
	static FileCacheStore() {
		// Runs once before the class is first used, so container is set before ClearAll reads it.
		FileCacheStore.container = FileCacheStore.CacheContainer.LoadFromFile();
	}

	public static void ClearAll() {
		string cachePath = FileCacheStore.CacheContainer.GetCachePath();
		FileStorage.DeleteFile(cachePath);
		foreach (FileCacheStore.FileCache fileCache in FileCacheStore.container.files) {
			fileCache.DeleteData();
		}
		FileCacheStore.container.files.Clear();
	}

	private static readonly FileCacheStore.CacheContainer container;

	[ObfuscationAttribute(Exclude = true)]
	[XmlTypeAttribute(TypeName = "FileCache")]
	public class FileCache {
		/// <summary>
		/// For example, an etag of abc gives the name cache_abc.
		/// </summary>
		private string GetLocalName() {
			return "cache_" + this.etag;
		}

		public string GetPath() {
			return Path.Combine(FileStorage.GetCachePath(), this.GetLocalName());
		}

		public void DeleteData() {
			FileStorage.DeleteFile(this.GetPath());
		}

		[XmlAttribute(AttributeName = "etag")]
		public string etag;
	}

	[XmlRoot(ElementName = "CacheCollection")]
	[ObfuscationAttribute(Exclude = true)]
	public class CacheContainer {
		public static string GetCachePath() {
			return Path.Combine(FileStorage.GetCachePath(), "cache.xml");
		}

		public static FileCacheStore.CacheContainer LoadFromFile() {
			string path = FileCacheStore.CacheContainer.GetCachePath();
			if (!File.Exists(path)) {
				return new FileCacheStore.CacheContainer();
			}
			try {
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(FileCacheStore.CacheContainer));
				using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
					XmlReaderSettings settings = new XmlReaderSettings();
					// With a null resolver, the reader does not load external resources that the
					// XML refers to.
					settings.XmlResolver = null;
					using (XmlReader xmlReader = XmlReader.Create(fileStream, settings)) {
						return (xmlSerializer.Deserialize(xmlReader) as FileCacheStore.CacheContainer);
					}
				}
			} catch (Exception ex) {
				Debug.LogWarning(string.Concat(new string[]
				{
					"Catched exception loading cache info to file, cancelling load. file: ",
					path,
					(ex != null) ? (" Error: " + ex.ToString()) : string.Empty
				}));
			}
			// This is reached only after an exception has been logged, so a failed load leaves an
			// empty index.
			return new FileCacheStore.CacheContainer();
		}

		[XmlArrayItem(ElementName = "FileCache")]
		[XmlArray(ElementName = "files")]
		public List<FileCacheStore.FileCache> files = new List<FileCacheStore.FileCache>();
	}
}
