using System;
using System.Threading;

namespace Privaren.Analysis
{
	/// <summary>
	/// The loading half of SpectrumFilePreloader: it owns the file, and a background thread loads
	/// the chunks that PreloadIfNecessary asks for into Memory (one slot per chunk of the file) and
	/// drops those no longer asked for.
	/// </summary>
	public partial class SpectrumFilePreloader
	{
		SpectrumFile file;
		readonly SpectrumFile.Chunk[] Memory;

		/// <summary>
		/// Takes ownership of file; preloadThreshold is how far ahead of the read time a chunk is
		/// loaded.
		/// </summary>
		public SpectrumFilePreloader(SpectrumFile file, TimeSpan preloadThreshold)
		{
			this.file = file;
			PreloadThreshold = preloadThreshold;
			int chunkCount = (file.NumberOfFrames + file.FramesPerChunk - 1) / file.FramesPerChunk;
			Memory = new SpectrumFile.Chunk[chunkCount];
			keepPreloadingThreadAlive = true;
			preloadingThread = new Thread(PreloadChunks) { IsBackground = true, Name = "SpectrumFilePreloader" };
			preloadingThread.Start();
		}

		void PreloadChunks()
		{
			while (true)
			{
				preloadingEvent.WaitOne();
				if (!keepPreloadingThreadAlive)
					return;

				int?[] wanted;
				lock (syncObject)
				{
					wanted = (int?[])preloadingChunkIndices.Clone();
				}
				foreach (int? index in wanted)
				{
					if (!index.HasValue || index.Value >= Memory.Length)
						continue;
					bool loaded;
					lock (syncObject)
					{
						loaded = Memory[index.Value] != null;
					}
					if (loaded)
						continue;
					// Loaded outside the lock, so ReadFrame is not held up by the file.
					SpectrumFile.Chunk chunk = file.ReadChunk(index.Value);
					lock (syncObject)
					{
						if (Memory[index.Value] == null)
							Memory[index.Value] = chunk;
						else
							chunk.Dispose();
					}
				}
				ReleaseUnusedChunks();
			}
		}
	}
}
