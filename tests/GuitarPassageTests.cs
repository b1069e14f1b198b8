using System;
using System.Collections.Generic;
using UniRx;
using Xunit;

// The song annotations' guitar passages ("/letguitarspeak ADDRESS"): their clips are the resources
// loaded before the song starts.
public class GuitarPassageTests
{
    [Fact]
    public void SongWithoutGuitarPassagesHasItsResourcesAtOnce()
    {
        var processor = new LetTheGuitarSpeakAnnotationProcessor();
        processor.ParseAnnotations(new List<ExerciseAnnotation>
        {
            new ExerciseAnnotation("/showball", TimeSpan.Zero),
            new ExerciseAnnotation("/letguitarspeak ", TimeSpan.FromSeconds(1)),
        });

        float reported = 0f;
        bool loaded = false;
        processor.LoadResources(new UniRx.Progress<float>(p => reported = p)).Subscribe(_ => loaded = true);

        // Only the processor's own annotation is kept; it names no clip, so nothing is loaded.
        Assert.Single(processor.Annotations);
        Assert.Equal(1f, reported);
        Assert.True(loaded);

        // Reaching it plays nothing and fails nothing.
        processor.Update(TimeSpan.FromSeconds(2));
        Assert.Equal(0, processor.CurrentIndex);
    }
}
