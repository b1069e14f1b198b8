/*
 * Checks the shared utilities directly, each test building one and feeding it small hand-made
 * inputs whose results can be worked out by hand. Tests that touch the frame loop or the
 * main-thread dispatcher call EngineLoop.Reset first and last, because that state is process-wide
 * and would carry into the next test. The private helpers at the end build strings the way native
 * code hands them over, and count disposals, so the native-side tests run without any native
 * library.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Privaren.Utilities;
using UniRx;
using UnityEngine;
using Xunit;

// Some jobs run on the engine stand-in's frame loop and main thread: the class shares the "Engine" collection.
[Collection("Engine")]
public class UtilitiesTests
{
    // A tempo map from tempo segments, read both ways.
    [Fact]
    public void TempoMapRoundTripsTimeAndPositionAcrossTempoChanges()
    {
        // Beats 0-4 at 2 beats/s, then beat 4 onwards at 1 beat/s, starting at 10 s.
        var map = TimePositionMap.CreateFrom(new List<double> { 0, 4 }, new[] { 2.0, 1.0 }, TimeSpan.FromSeconds(10));

        // 11 s is 1 s after the 10 s start, at 2 beats/s, so position 2.
        Assert.Equal(2.0, map.GetPosition(TimeSpan.FromSeconds(11)), 9);
        // Beats 0-4 take 2 s at 2 beats/s, ending at 12 s; the half second after that runs at 1
        // beat/s, so 4 + 0.5 = 4.5.
        Assert.Equal(4.5, map.GetPosition(TimeSpan.FromSeconds(12.5)), 9);
        Assert.Equal(2.0, map.SpeedAt(TimeSpan.FromSeconds(11)), 9);
        Assert.Equal(1.0, map.SpeedAt(TimeSpan.FromSeconds(12.5)), 9);
        // The sampled times cover both segments and the 12 s boundary between them; each must
        // survive the position round trip to six decimal places.
        foreach (var seconds in new[] { 10.0, 11.25, 12.0, 12.75 })
        {
            var time = TimeSpan.FromSeconds(seconds);
            Assert.Equal(time.TotalSeconds, map.GetTime(map.GetPosition(time)).TotalSeconds, 6);
        }
    }

    // The maps rest on strictly increasing key points.
    [Fact]
    public void TempoMapRejectsKeyTimesThatDoNotIncrease()
    {
        // Two equal key times are not strictly increasing, so the constructor must refuse them.
        var times = new[] { TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1) };
        Assert.Throws<ArgumentException>(() => new TimePositionMap(times, new[] { 0.0, 1.0 }));
    }

    [Fact]
    public void TimeRangesIntersectAndUnite()
    {
        var a = TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
        // b runs from 3 s to 7 s and overlaps a from 3 s to 5 s.
        var b = TimeRange.FromStartAndDuration(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(4));
        var far = TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(9), TimeSpan.FromSeconds(10));

        Assert.Equal(TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(5)), a.Intersection(b));
        Assert.Equal(TimeRange.FromStartAndEnd(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(7)), a.Union(b));
        // far, from 9 s to 10 s, shares no time with a, so there is no intersection and the result
        // is null.
        Assert.Null(a.Intersection(far));
    }

    // Similarity matrices of feature rows.
    [Fact]
    public void SimilarityMatricesCompareFeatureRows()
    {
        // Rows 0 and 2 point the same way at different lengths; row 1 is orthogonal to both.
        var rows = new[] { new[] { 1f, 0f }, new[] { 0f, 1f }, new[] { 2f, 0f } };

        var self = Matrix.CalculateSelfSimilarityMatrix(rows);
        // Equal direction scores 1 even though the lengths differ, so length does not count.
        Assert.Equal(1f, self[0, 2], 3);   // same direction
        // Orthogonal rows score 0.5 on this matrix's scale, not 0.
        Assert.Equal(0.5f, self[0, 1], 3); // orthogonal
        Assert.Equal(self[1, 0], self[0, 1]);

        var cross = Matrix.CalculateCrossSimilarityMatrix(rows, rows, 1);
        Assert.Equal(1f, cross[0, 0], 2);  // correlated windows
        // These values fit a correlation of the two rows: centred, [1, 0] becomes [0.5, -0.5] and
        // [0, 1] becomes [-0.5, 0.5], which are exact opposites.
        Assert.Equal(-1f, cross[0, 1], 2); // anti-correlated windows
    }

    // Tunings and instruments.
    [Fact]
    public void TuningsAreFoundByTheirNotes()
    {
        var standard = Tuning.GetStandardTuning(Instrument.Guitar);
        Assert.Equal("Standard tuning", Tuning.GetName(standard.MidiNotes));
        // The notes run from the highest string to the lowest; MIDI 38 is D2, the low string a
        // tone below standard's E2.
        Assert.Equal("Drop D", Tuning.GetName(new sbyte[] { 64, 59, 55, 50, 45, 38 }));
        // The octaves follow the same high-to-low order, E4 down to E2, and the first frequency is
        // E4's 329.63 Hz.
        Assert.Equal(new[] { 4, 3, 3, 3, 2, 2 }, standard.NoteOctaves);
        Assert.Equal(329.63f, standard.Frequencies.First(), 1);
        Assert.Equal(new[] { "E", "B", "G", "D", "A", "E" }, standard.NoteNames);

        // Four strings with no known name: the tuning is still built, the instrument is inferred
        // as bass, and the name is empty.
        var unknown = Tuning.GetTuning(new sbyte[] { 43, 38, 33, 25 });
        Assert.Equal(Instrument.Bass, unknown.Instrument);
        Assert.Equal(string.Empty, unknown.Name);

        Assert.Equal(MidiUtilities.MidiInstrument.Acoustic_Bass, Instrument.Bass.DefaultMidiInstrument());
        Assert.Equal(Instrument.Ukulele, InstrumentEx.Parse("ukulele"));
        // An empty string parses to Unknown rather than throwing.
        Assert.Equal(Instrument.Unknown, InstrumentEx.Parse(""));
    }

    // The interval tree that the tab score uses to find what sounds at a tick.
    [Fact]
    public void IntervalTreeFindsTheIntervalsHoldingATick()
    {
        // Three consecutive 480-tick measures that touch at 480 and 960.
        var measures = new[] { (0, 480), (480, 960), (960, 1440) };
        var tree = new IntervalTree.IntervalTree<int>(
            measures.Select((m, i) => new IntervalTree.Interval<int>(m.Item1, m.Item2, m, i)));
        var notes = new IntervalTree.IntervalTree<int>(new[]
        {
            new IntervalTree.Interval<int>(0, 960, "long", 0),
            new IntervalTree.Interval<int>(240, 480, "short", 1),
        });

        // Tick 480 is the end of measure 0 and the start of measure 1, and only measure 1 is
        // returned, so intervals include their start and exclude their end.
        Assert.Equal(new[] { 1 }, tree.Search(480).Select(i => i.Index)); // start inside, end not
        Assert.Equal(new[] { 2 }, tree.Search(1000).Select(i => i.Index));
        // 1440 is the end of the last measure, so nothing holds it.
        Assert.Empty(tree.Search(1440));
        Assert.Equal(new object[] { "long", "short" }, notes.Search(300).Select(i => i.ObjectRef));
        // At 480 the short note has just ended, so only the long note still holds the tick.
        Assert.Equal(new object[] { "long" }, notes.Search(480).Select(i => i.ObjectRef));
    }

    [Fact]
    public void ReferenceCountedDisposesTheTargetWithTheLastHandle()
    {
        var target = new CountingDisposable();
        var first = ReferenceCounted.Create(target);
        var second = first.Reference();

        first.Dispose();
        // A second Dispose on the same handle must not count again; if it did, the count would
        // reach zero and dispose the target while the second handle still lives.
        first.Dispose();
        Assert.Equal(0, target.Disposals);
        // A disposed handle can no longer hand out new references.
        Assert.Throws<ObjectDisposedException>(() => first.Reference());

        second.Dispose();
        // Only the release of the last live handle disposes the target, and it does so exactly
        // once.
        Assert.Equal(1, target.Disposals);
    }

    [Fact]
    public void JsonConvertersReadTextAndNumbers()
    {
        var span = new TimeSpanJsonConverter();
        Assert.Equal(TimeSpan.FromSeconds(90), JsonConvert.DeserializeObject<TimeSpan>("\"00:01:30\"", span));
        // A bare number is read as seconds, so 1.5 becomes 1.5 s.
        Assert.Equal(TimeSpan.FromSeconds(1.5), JsonConvert.DeserializeObject<TimeSpan>("1.5", span));
        Assert.Equal("\"00:01:30\"", JsonConvert.SerializeObject(TimeSpan.FromSeconds(90), span));
        // Text that is not a time span fails with the serializer's exception rather than yielding
        // a default value.
        Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<TimeSpan>("\"soon\"", span));

        // 2.6 rounds up to 3 instead of being truncated to 2.
        Assert.Equal(3, JsonConvert.DeserializeObject<int>("2.6", new FloatToRoundedIntJsonConverter()));
    }

    // Values queued on worker threads reach observers on the main thread, once a frame.
    [Fact]
    public void WorkerThreadEventsAreDeliveredOnTheMainThread()
    {
        EngineLoop.Reset();
        MainThreadDispatcher.Initialize();
        var seen = new List<string>();
        using (var events = UnityThreadEvent.CreateForValueType<int>(4))
        using (events.Subscribe(v => seen.Add(v + (MainThreadDispatcher.IsInMainThread ? " main" : " worker"))))
        {
            var worker = new Thread(() => { events.QueueEvent(1); events.QueueEvent(2); });
            worker.Start();
            worker.Join();
            // Events queued from the worker wait in the queue; nothing reaches the observer until
            // a main-thread update.
            Assert.Empty(seen);

            // The update delivers both queued values, in queue order, on the main thread.
            UnityThreadSynced.Update(); // what the game's initializer does every frame
            Assert.Equal(new[] { "1 main", "2 main" }, seen);

            events.QueueEvent(3); // queued on the main thread: delivered at once
            Assert.Equal("3 main", seen.Last());
        }
        EngineLoop.Reset();
    }

    [Fact]
    public void AsyncCacheSharesOneLoadPerKeyAndForgetsFailures()
    {
        var loads = 0;
        // The key selector lowercases its input, so "Song" and "SONG" share one key and one load;
        // each successful load yields the string's length, 4 here.
        var cache = new AsyncCache<string, string, int>(s => s.ToLowerInvariant(), s =>
        {
            loads++;
            return s == "bad" ? Observable.Throw<int>(new IOException("no")) : Observable.Return(s.Length);
        });

        var values = new List<int>();
        cache.Get("Song").Subscribe(values.Add);
        cache.Get("SONG").Subscribe(values.Add);
        Assert.Equal(new[] { 4, 4 }, values);
        Assert.Equal(1, loads);

        // Each failed load is dropped from the cache, so the second request loads again: one
        // success plus two failures makes 3 loads.
        cache.Get("bad").Subscribe(_ => { }, _ => { });
        cache.Get("bad").Subscribe(_ => { }, _ => { });
        Assert.Equal(3, loads);
    }

    [Fact]
    public void PlayerPrefsAreKeptUnderTheirObservedKey()
    {
        var profile = new BehaviorSubject<string>("ann");
        // A fresh key for each run, because stored prefs outlive the process.
        var prefix = "p003.volume." + Guid.NewGuid().ToString("N");
        using (var volume = new PlayerPref<float>(prefix, 0.5f, profile))
        {
            Assert.Equal(0.5f, volume.Value);
            volume.Value = 0.8f;
            // The stored key is the prefix, an underscore and the profile the observable currently
            // holds.
            Assert.Equal(0.8f, PlayerPrefs.GetFloat(prefix + "_ann"));

            profile.OnNext("bob");
            // Switching to another profile reads that profile's own key, which is unset, so the
            // default 0.5 comes back.
            Assert.Equal(0.5f, volume.Value);
            profile.OnNext("ann");
            // Switching back to the first profile finds its stored 0.8 again; the cast reads the
            // value through the implicit conversion.
            Assert.Equal(0.8f, (float)volume);
        }
    }

    // The Android helpers, answered by the engine's Android bridge as a desktop would.
    [Fact]
    public void AndroidHelpersFallBackWhereNoAndroidAnswers()
    {
        EngineLoop.Reset();
        // With no Android behind the bridge, the version is null, the permission counts as
        // granted, and asking for it must not throw.
        Assert.Null(AndroidSDK.Version());
        Assert.True(AndroidMicrophonePermissions.HasPermission());
        AndroidMicrophonePermissions.AskPermission();
        Assert.Equal(RuntimePlatform.Android, PlatformDefines.Platform);

        var go = new GameObject("fading");
        UnityObjectDestroyer.Destroy(go, 1);
        UnityObjectDestroyer.ManualUpdate();
        EngineLoop.Step();
        // After one update and frame the object still exists; only the second pass destroys it,
        // and Unity's overloaded == then compares it equal to null.
        Assert.True(go != null);
        UnityObjectDestroyer.ManualUpdate();
        EngineLoop.Step();
        Assert.True(go == null);
        EngineLoop.Reset();
    }

    // Off iOS the microphone's permission state is asked of no iOS code: it is not yet determined.
    [Fact]
    public void MicrophonePermissionStatusOffIOSIsUndetermined()
    {
        Assert.Equal(MicrophonePermission.PermissionState.Undetermined, NVPermissionStatus.GetMicrophonePermissionStatus());
        Assert.Equal(MicrophonePermission.PermissionState.Undetermined, MicPermissionCheckerForIOS.GetMicPermissionStatus());
    }

    // The parts that need no native library: strings and handles handed to native code.
    [Fact]
    public void NativeStringsAndHandlesAreMarshalled()
    {
        // UTF-8 with a terminator: a takes 1 byte, ñ 2 and b 1, plus the trailing 0, so 5 bytes.
        var encoded = NativeString.Encode("añb");
        Assert.Equal(0, encoded.Last());
        var data = Marshal.AllocHGlobal(encoded.Length);
        try
        {
            Marshal.Copy(encoded, 0, data, encoded.Length);
            // allocated is false here because the finally block frees this memory itself.
            var handle = new NativeString.Handle { size = new UIntPtr((uint)encoded.Length), data = data, allocated = false };
            Assert.Equal("añb", NativeString.Decode(handle));
        }
        finally
        {
            Marshal.FreeHGlobal(data);
        }

        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, new byte[10]);
        // A path converts implicitly into a file-region handle whose size is the file's length, 10
        // bytes.
        NativeFileRegion.Handle region = path;
        Assert.Equal(10UL, region.Size.ToUInt64());
        File.Delete(path);

        var held = new CountingDisposable();
        var wrapper = new FakeNativeObject(held);
        Assert.Equal(new UIntPtr(42), wrapper.NativeHandle);
        wrapper.Dispose();
        wrapper.Dispose();
        // Two Dispose calls run the native release once and dispose the held object once, and
        // afterwards the handle can no longer be read.
        Assert.Equal(1, wrapper.NativeDisposals);
        Assert.Equal(1, held.Disposals);
        Assert.Throws<ObjectDisposedException>(() => wrapper.NativeHandle);
    }

    // Worker threads made for native work register with the (Android) JNI through the main thread first.
    [Fact]
    public void RegisteredThreadsRunTheirWorkAfterRegistering()
    {
        EngineLoop.Reset();
        MainThreadDispatcher.Initialize();
        var ran = false;
        // ran is set to true only if the work runs off the main thread.
        var thread = JNIRegisteredThread.Make(() => ran = !MainThreadDispatcher.IsInMainThread);
        thread.Start();
        for (var i = 0; i < 500 && thread.IsAlive; i++)
        {
            // The thread cannot finish until the main thread has done its part of the
            // registration, so the loop keeps stepping frames, up to 500 times, until it does.
            EngineLoop.Step(); // the registration helper is made on the main thread
            Thread.Sleep(2);
        }
        Assert.False(thread.IsAlive);
        Assert.True(ran);
        EngineLoop.Reset();
    }

    // Native callbacks (here called by the test in place of a native subscription) become observable values.
    [Fact]
    public void NativeCallbacksBecomeObservableValues()
    {
        EngineLoop.Reset();
        MainThreadDispatcher.Initialize();
        var received = new List<string>();
        var completed = false;
        NativeObservable.ForString(callbacks =>
        {
            callbacks.OnNext(callbacks.ObserverId, NativeStringPointer("first"));
            callbacks.OnNext(callbacks.ObserverId, NativeStringPointer("second"));
            callbacks.OnCompleted(callbacks.ObserverId);
            return UIntPtr.Zero; // no native subscription to destroy
        }).Subscribe(received.Add, () => completed = true);
        // The values arrive during Subscribe, but releasing the finished subscription needs one
        // frame on the main thread.
        EngineLoop.Step(); // the finished subscription is released on the main thread
        Assert.Equal(new[] { "first", "second" }, received);
        Assert.True(completed);

        AudioDeviceTypeInfo device = null;
        NativeObservable.ForJsonSerializable<AudioDeviceTypeInfo>(callbacks =>
        {
            callbacks.OnNext(callbacks.ObserverId, NativeStringPointer("{\"Name\": \"ALSA\", \"InputDevices\": [\"mic\"]}"));
            return UIntPtr.Zero;
        }).Subscribe(d => device = d).Dispose();
        Assert.Equal("ALSA", device.Name);
        Assert.Equal(new[] { "mic" }, device.InputDevices);

        Exception error = null;
        NativeObservable.ForUnit(callbacks =>
        {
            // Errors take the string handle itself, not a pointer to it, and its text becomes the
            // exception's message.
            callbacks.OnError(callbacks.ObserverId, NativeStringHandle("no device"));
            return UIntPtr.Zero;
        }).Subscribe(_ => { }, e => error = e);
        EngineLoop.Step();
        Assert.Equal("no device", error.Message);
        EngineLoop.Reset();
    }

    // A string as native code hands it over: UTF-8 with its terminator, in memory the receiver frees.
    static NativeString.Handle NativeStringHandle(string text)
    {
        var bytes = NativeString.Encode(text);
        var data = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, data, bytes.Length);
        // allocated is true: the memory belongs to the receiver, which the header comment says
        // frees it.
        return new NativeString.Handle { size = new UIntPtr((uint)bytes.Length), data = data, allocated = true };
    }

    static UIntPtr NativeStringPointer(string text)
    {
        var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(NativeString.Handle)));
        // Callbacks take the handle by address, so the struct is copied into a block of unmanaged
        // memory sized for it.
        Marshal.StructureToPtr(NativeStringHandle(text), pointer, false);
        return new UIntPtr((ulong)pointer.ToInt64());
    }

    /// <summary>
    /// A wrapper around native handle 42 that counts how often its native release runs; it also
    /// keeps the given object alive through a GCHandle.
    /// </summary>
    sealed class FakeNativeObject : NativeWrapper
    {
        public int NativeDisposals;
        public FakeNativeObject(IDisposable held) : base(new UIntPtr(42), GCHandle.Alloc(held)) { }
        protected override void NativeDispose() { NativeDisposals++; }
    }

    /// <summary>
    /// Counts its Dispose calls so tests can check that a target is disposed exactly once.
    /// </summary>
    sealed class CountingDisposable : IDisposable
    {
        public int Disposals;
        public void Dispose() { Disposals++; }
    }
}
