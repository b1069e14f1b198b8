// The content CDN (the game's CloudFrontBaseUrl, pointed here by the cdn_url setting): the files made for the
// run (data/cdn, e.g. the tuning tutorials of the onboarding) and the voice-overs. The voice-overs are recordings
// that are not here (missing art): each is answered with a silent clip, as a missing sound file loads as one.
using System;
using System.IO;

namespace GameServer
{
    public static partial class Routes
    {
        const int SilentClipRate = 22050;

        static void Cdn(Server server)
        {
            Store store = server.Store;

            server.On("GET", "/onboarding/{file}", r =>
            {
                byte[] file;
                return store.CdnFiles.TryGetValue("onboarding/" + r["file"], out file)
                    ? Reply.Bytes(file, r["file"].EndsWith(".json") ? "application/json; charset=utf-8" : "application/octet-stream")
                    : Reply.Error(404, "No such file");
            }, signedIn: false);

            server.On("GET", "/voiceovers/{file}", r => Reply.Bytes(SilentClip(), "audio/wav"), signedIn: false);
        }

        /// <summary>A tenth of a second of silence, a mono 16-bit PCM WAV.</summary>
        static byte[] SilentClip()
        {
            int samples = SilentClipRate / 10;
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + 2 * samples);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(SilentClipRate);
                writer.Write(2 * SilentClipRate);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(2 * samples);
                writer.Write(new byte[2 * samples]);
                writer.Flush();
                return ms.ToArray();
            }
        }
    }
}
