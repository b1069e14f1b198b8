using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;

// Songs and collections: the song's meta and a collection as the server sends them, the
// names read from the server, and the value a list row follows.
public class SongsTests
{
    // Job: a song's "meta" object from the server gives its tuning, capo, counts and licence flag,
    // and an upload sends back only the fields that are set.
    [Fact]
    public void SongMetaIsReadFromServerJsonAndSentBackForUpload()
    {
        var meta = JsonConvert.DeserializeObject<SongSongMeta>(
            "{\"tuning\":[64,59,55,50,45,40],\"capo\":2,\"playCount\":12.0,\"simplePlayCount\":5,\"isLicensed\":true,\"isMelodyTranscribed\":true}");

        Assert.Equal(new sbyte[] { 64, 59, 55, 50, 45, 40 }, meta.Tuning);
        Assert.Equal(2, meta.Capo);
        Assert.Equal(12, meta.PlayCount);
        Assert.True(meta.IsLicensed);

        var upload = meta.ToRequestDictionary();
        Assert.Equal(2, upload["capo"]);
        Assert.Equal(true, upload["isMelodyTranscribed"]);
        Assert.False(upload.ContainsKey("playCount"));
    }

    [Fact]
    public void SongMetaWithoutCapoOrTuningSendsNeither()
    {
        var upload = new SongSongMeta().ToRequestDictionary();
        Assert.False(upload.ContainsKey("capo"));
        Assert.False(upload.ContainsKey("tuning"));
        Assert.Equal(false, upload["isTranscribed"]);
    }

    // Job: a collection from the server: its kind, origin and owner are read by name.
    [Fact]
    public void CollectionDetailsAreReadFromServerJson()
    {
        var details = JsonConvert.DeserializeObject<CollectionDetails>(
            "{\"_id\":\"c1\",\"title\":\"Rock\",\"type\":\"Link\",\"origin\":\"User\",\"link_target\":\"songs/home\",\"owner_data\":{\"_id\":\"u1\",\"username\":\"ann\"}}");

        Assert.Equal("c1", details.Id);
        Assert.Equal(CollectionType.Link, details.CollectionType);
        Assert.Equal(LineageType.User, details.Origin);
        Assert.Equal("ann", details.OwnerData.Username);
    }

    // Home rows name their kind with the server's spelling ("favorites", "FAVORITES").
    [Fact]
    public void EnumNamesFromTheServerIgnoreCaseAndUnknownNamesGiveTheDefault()
    {
        Assert.Equal(CollectionSize.Large, EnumHelpers.ParseEnumOrDefault<CollectionSize>("LARGE", true));
        Assert.Equal(CollectionSize.Small, EnumHelpers.ParseEnumOrDefault<CollectionSize>("huge", true));
        Assert.Equal(CollectionSize.Small, EnumHelpers.ParseEnumOrDefault<CollectionSize>(null, true));
    }

    // Songs are parsed off the main thread, one after another on one thread.
    [Fact]
    public void SingleThreadedSchedulerRunsWorkInOrderOnOneThread()
    {
        var scheduler = new Privaren.Utilities.SingleThreadedScheduler();
        var order = new List<int>();
        var threads = new HashSet<int>();
        var done = new System.Threading.ManualResetEvent(false);

        var hold = new System.Threading.ManualResetEvent(false);

        scheduler.Schedule(() => { hold.WaitOne(5000); order.Add(1); threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); });
        scheduler.Schedule(() => { order.Add(2); }).Dispose();
        scheduler.Schedule(System.TimeSpan.FromMilliseconds(20), () => { order.Add(3); threads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); done.Set(); });
        hold.Set();

        Assert.True(done.WaitOne(5000));
        Assert.Equal(new[] { 1, 3 }, order);
        Assert.Single(threads);
        Assert.DoesNotContain(System.Threading.Thread.CurrentThread.ManagedThreadId, threads);
    }

    // A row redraws when its content changes, and not when the same content is set again.
    [Fact]
    public void ObservedPropertyCallsBackOnlyOnChange()
    {
        int calls = 0;
        var property = new ObservedProperty<string>(() => calls++);

        property.Value = "song";
        property.Value = "song";
        property.Value = null;

        Assert.Equal(2, calls);
        Assert.Null(property.Value);
    }

    // Rule: only the next part of a song is left when the part before it earned stars and the
    // next part has no play yet.
    [Fact]
    public void OnlyTheNextPartIsLeftWhenThePreviousPartEarnedStars()
    {
        SongPlayRecords.ResetSongPlays();
        SongPlayRecords.RecordSongPlay(new AbstractSongPlayInformation("song", 0, 100, 2));

        Assert.True(SongPlayRecords.HaveCompletedEverythingButNext("song", 1));
        Assert.False(SongPlayRecords.HaveCompletedEverythingButNext("song", 2));
        SongPlayRecords.ResetSongPlays();
    }
}
