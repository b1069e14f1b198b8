// The content CDN (the game's CloudFrontBaseUrl, pointed here by the cdn_url setting): the files made for the
// run (data/cdn, e.g. the tuning tutorials of the onboarding, the in-house ads and the video editor's catalogue) and the voice-overs. The
// voice-overs are recordings that are not here (missing art): each is answered with a silent clip, as a missing
// sound file loads as one.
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

            server.On("GET", "/onboarding/{file}", r => CdnFile(store, "onboarding/" + r["file"]), signedIn: false);

            // The voice teachers' pictures (the media host that the code names is pointed here).
            server.On("GET", "/InteractiveVideos/FTUX/img/{file}", r => CdnFile(store, "InteractiveVideos/FTUX/img/" + r["file"]), signedIn: false);
            // The interactive video editor's catalogue of videos and their thumbnails (blank), on the videos host the code
            // names (pointed here too).
            server.On("GET", "/InteractiveVideos/{file}", r => CdnFile(store, "InteractiveVideos/" + r["file"]), signedIn: false);

            server.On("GET", "/voiceovers/{file}", r => Reply.Bytes(SilentClip(), "audio/wav"), signedIn: false);

            // The in-house ads (Premium/Definitions/*Defs.json: the ads, their sets and the ad lessons; Premium/Ads:
            // their pictures). The definitions name their media by "{cdn}", the address this CDN is reached at.
            server.On("GET", "/Premium/{folder}/{file}", r =>
            {
                byte[] file;
                if (!store.CdnFiles.TryGetValue("Premium/" + r["folder"] + "/" + r["file"], out file))
                    return Reply.Error(404, "No such file");
                return r["file"].EndsWith(".json")
                    ? Reply.Bytes(System.Text.Encoding.UTF8.GetBytes(System.Text.Encoding.UTF8.GetString(file).Replace("{cdn}", r.BaseAddress)), "application/json; charset=utf-8")
                    : Reply.Bytes(file, r["file"].EndsWith(".png") ? "image/png" : "application/octet-stream");
            }, signedIn: false);
        }

        /// <summary>A file of data/cdn by its path, typed by its extension; 404 where there is none.</summary>
        static Reply CdnFile(Store store, string path)
        {
            byte[] file;
            if (!store.CdnFiles.TryGetValue(path, out file))
                return Reply.Error(404, "No such file");
            return Reply.Bytes(file, path.EndsWith(".json") ? "application/json; charset=utf-8" : path.EndsWith(".png") ? "image/png" : "application/octet-stream");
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
