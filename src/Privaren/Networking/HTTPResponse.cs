namespace Privaren.Networking
{
    using BestHTTP.Caching;

    /// <summary>
    /// A response that only holds an HTTP status code and the downloaded file's filename
    /// </summary>
    public struct Download
    {
        /// <summary>
        /// The downloaded file's filename
        /// </summary>
        public readonly string Filename;

        /// <summary>
        /// The body length 
        /// </summary>
        public readonly int BodyLength;

        /// <summary>
        /// Create a new <see cref="Download"/>
        /// </summary>
        public Download(HTTPCacheFileInfo cacheFileInfo)
        {
            // The path comes from BestHTTP's cache entry, so the file's lifetime follows that
            // cache.
            Filename = cacheFileInfo.GetPath();
            BodyLength = cacheFileInfo.BodyLength;
        }

        public static implicit operator NativeFileRegion.Handle(Download d)
        {
            var fileInfo = new System.IO.FileInfo(d.Filename);
            // The body is assumed to sit at the end of the cache file. For example, a 1200-byte
            // file with a 1000-byte body gives offset 200.
            var bodyOffset = fileInfo.Length - d.BodyLength;
            return new NativeFileRegion.Handle(d.Filename, bodyOffset, d.BodyLength);
        }
    }

    /// <summary>
    /// A response that only holds the HTTP status code and the object the request was deserialized to
    /// </summary>
    /// <typeparam name="T">The type of the stored response data</typeparam>
    public struct ObjectResponse<T>
    {
        /// <summary>
        /// The deserialized object
        /// </summary>
        public readonly T Data;

        /// <summary>
        /// The returned HTTP status code
        /// </summary>
        public readonly int Status;

        /// <summary>
        /// Create a new <see cref="ObjectResponse{T}"/>
        /// </summary>
        public ObjectResponse(T data, int status)
        {
            // Status is a success code when created by the executor, because failures go to
            // OnError instead.
            Data = data;
            Status = status;
        }
    }

    /// <summary>
    /// A response that only holds the downloaded bytes and the HTTP status code
    /// </summary>
    public struct ByteResponse
    {
        /// <summary>
        /// The downloaded bytes
        /// </summary>
        public readonly byte[] Data;

        /// <summary>
        /// The returned HTTP status code
        /// </summary>
        public readonly int Status;

        /// <summary>
        /// Create a new <see cref="ByteResponse"/>
        /// </summary>
        public ByteResponse(byte[] data, int status)
        {
            // The Data array is stored as is, with no copy.
            Data = data;
            Status = status;
        }
    }
}
