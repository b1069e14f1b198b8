/*
 * Contract for running requests described by IRequestData and getting results as UniRx
 * observables. Results come back as typed JSON objects, raw bytes, a file download or a Unity
 * texture, and each call can take an optional progress sink.
 */
using UnityEngine;
using UniRx;

namespace Privaren.Networking
{
    public interface IHTTPExecutor
    {
        IObservable<ObjectResponse<T>> RequestJson<T>(IRequestData data, IProgress<float> progress = null);
        IObservable<ByteResponse> RequestBytes(IRequestData data, IProgress<float> progress = null);

        IObservable<Download>    DownloadFile (IRequestData data, IProgress<float> progress = null);
        IObservable<Texture2D>   DownloadImage(IRequestData data, IProgress<float> progress = null);
    }
}
