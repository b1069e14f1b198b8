using System;
using System.Collections;
using System.Globalization;
using UniRx;
using UnityEngine;

/// <summary>
/// A backing track played by the YouTube player in a web page. A subclass hosts the page (a web
/// view), runs scripts in it (EvalJS) and reports what the player says (state, error, duration,
/// playback rates, position); this base drives the player through the YouTube IFrame API and gives
/// the game a playback source. The video's sound is the page's own, so it is heard only while the
/// player plays unmuted.
/// </summary>
public abstract class YouTubePlaybackSource : IPlaybackSource, IDisposable
{
    /// <summary>The video can't be played here (not found, or its owner refuses embedding).</summary>
    public class NotPlayableException : Exception
    {
        public NotPlayableException(string message) : base(message)
        {
        }
    }

    private readonly Subject<TimeSpan> looped = new Subject<TimeSpan>();
    private readonly Subject<TimeSpan> playheadJumped = new Subject<TimeSpan>();
    private PlaybackPositionEstimate? positionEstimate;
    private bool muted;
    private float volume = 1f;
    private double playbackSpeed = 1.0;

    protected YouTubePlaybackSource()
    {
        PlayerState = YouTubePlayerState.UnStarted;
        SupportedPlaybackRates = new[] { 1.0 };
    }

    /// <summary>Runs a script in the player's page.</summary>
    protected abstract void EvalJS(string script);

    /// <summary>Places and shows the video on screen.</summary>
    public abstract IYoutubeGUIPositioner GetGUIPositioner();

    public abstract void Dispose();

    /// <summary>The error the player stopped with; null while there is none.</summary>
    public YouTubeErrorCode? ErrorCode { get; protected set; }

    public YouTubePlayerState PlayerState { get; protected set; }

    public TimeSpan Duration { get; protected set; }

    public double[] SupportedPlaybackRates { get; protected set; }

    /// <summary>
    /// The player's error number as an error: 0 is none, the player's known codes keep their
    /// meaning, any other number is an unknown error.
    /// </summary>
    public static YouTubeErrorCode? IntToError(int code)
    {
        if (code == 0)
        {
            return null;
        }
        return Enum.IsDefined(typeof(YouTubeErrorCode), code) ? (YouTubeErrorCode)code : YouTubeErrorCode.UnknownError;
    }

    /// <summary>Heard now: the player plays and is neither muted nor at volume 0.</summary>
    public bool CurrentlyAudible
    {
        get { return PlayerState == YouTubePlayerState.Playing && !Mute && Volume > 0f; }
    }

    public PlaybackState PlaybackState
    {
        get
        {
            switch (PlayerState)
            {
                case YouTubePlayerState.Playing:
                    return PlaybackState.Playing;
                case YouTubePlayerState.Buffering:
                    return PlaybackState.Buffering;
                case YouTubePlayerState.Ended:
                    return PlaybackState.ReachedEnd;
                case YouTubePlayerState.UnStarted:
                    return PlaybackState.NotLoaded;
                default:
                    return PlaybackState.Paused;
            }
        }
    }

    /// <summary>When a reported position passes the range's end, playback jumps to its start.</summary>
    public TimeRange? LoopRange { get; set; }

    public UniRx.IObservable<TimeSpan> Looped
    {
        get { return looped; }
    }

    public UniRx.IObservable<TimeSpan> PlayheadJumped
    {
        get { return playheadJumped; }
    }

    public void Play()
    {
        EvalJS("player.playVideo();");
    }

    public void Pause()
    {
        EvalJS("player.pauseVideo();");
    }

    public void SeekTo(TimeSpan position, bool isJump)
    {
        EvalJS(string.Format(CultureInfo.InvariantCulture, "player.seekTo({0}, true);", position.TotalSeconds));
        positionEstimate = new PlaybackPositionEstimate(position, DSPTime.Now);
        playheadJumped.OnNext(position);
    }

    public bool Mute
    {
        get { return muted; }
        set
        {
            muted = value;
            EvalJS(muted ? "player.mute();" : "player.unMute();");
        }
    }

    /// <summary>0 to 1; the player takes 0 to 100.</summary>
    public float Volume
    {
        get { return volume; }
        set
        {
            volume = Mathf.Clamp01(value);
            EvalJS(string.Format(CultureInfo.InvariantCulture, "player.setVolume({0});", Mathf.RoundToInt(volume * 100f)));
        }
    }

    public double PlaybackSpeed
    {
        get { return playbackSpeed; }
        set
        {
            playbackSpeed = value;
            EvalJS(string.Format(CultureInfo.InvariantCulture, "player.setPlaybackRate({0});", value));
        }
    }

    public void SetFilter(BiquadFilter filter)
    {
        // The page plays the sound itself, so the engine's filters can't reach it.
    }

    public PlaybackPositionEstimate? LatestPositionEstimate
    {
        get { return positionEstimate; }
    }

    /// <summary>The sound does not go through the engine's output, so none of its latency applies.</summary>
    public TimeSpan ConstantOutputLatency
    {
        get { return TimeSpan.Zero; }
    }

    /// <summary>
    /// The player's position at the time the subclass asked for it (jsNow is the page's clock then);
    /// loops back when the position passes the loop range.
    /// </summary>
    protected void ReportPlaybackPosition(TimeSpan position, DSPTime requestTime, double jsNow)
    {
        positionEstimate = new PlaybackPositionEstimate(position, requestTime);
        if (LoopRange.HasValue && PlayerState == YouTubePlayerState.Playing && position >= LoopRange.Value.End)
        {
            SeekTo(LoopRange.Value.Start, false);
            looped.OnNext(LoopRange.Value.Start);
        }
    }

    /// <summary>Sizes the player in the page (pixels).</summary>
    protected void ResizeVideo(Vector2 size)
    {
        EvalJS(string.Format(CultureInfo.InvariantCulture, "player.setSize({0}, {1});", Mathf.RoundToInt(size.x), Mathf.RoundToInt(size.y)));
    }

    /// <summary>
    /// The page that hosts the player: it loads the YouTube IFrame API, makes a player of the
    /// given size for the video and keeps what the player reports in page variables (playerReady,
    /// duration, errorCode, playerState, playbackRates) that the subclass's script reads.
    /// </summary>
    protected static string GetHtmlContent(int width, int height, string videoId, string javaScript)
    {
        return string.Format(CultureInfo.InvariantCulture, @"<!DOCTYPE html>
<html><head><meta name=""viewport"" content=""width=device-width, initial-scale=1"">
<style>html,body{{margin:0;padding:0;background:#000;overflow:hidden;}}</style></head>
<body><div id=""player""></div>
<script>
var player;
var playerReady = false;
var duration = 0;
var errorCode = 0;
var playerState = -1;
var playbackRates = [1];
function onYouTubeIframeAPIReady() {{
    player = new YT.Player('player', {{
        width: '{0}', height: '{1}', videoId: '{2}',
        playerVars: {{ playsinline: 1, controls: 0, rel: 0 }},
        events: {{
            'onReady': function(e) {{ duration = player.getDuration(); playbackRates = player.getAvailablePlaybackRates(); playerReady = true; }},
            'onStateChange': function(e) {{ playerState = e.data; if (duration <= 0) {{ duration = player.getDuration(); }} }},
            'onError': function(e) {{ errorCode = e.data; }}
        }}
    }});
}}
{3}
</script>
<script src=""https://www.youtube.com/iframe_api""></script>
</body></html>", width, height, videoId, javaScript);
    }

    /// <summary>Emits once, on the first frame the condition holds.</summary>
    protected static UniRx.IObservable<Unit> WaitFor(Func<bool> condition)
    {
        return Observable.EveryUpdate().Where(_ => condition()).First().AsUnitObservable();
    }

    /// <summary>
    /// Ends when the ready player can play the video; a video that is gone or refused in embedded
    /// players ends it with NotPlayableException.
    /// </summary>
    protected IEnumerator EnsureVideoPlayability()
    {
        // One frame for an error the player reports right after getting ready.
        yield return null;
        if (ErrorCode == YouTubeErrorCode.RequestedVideoNotFound)
        {
            throw new NotPlayableException("This YouTube video was not found.");
        }
        if (ErrorCode == YouTubeErrorCode.NotAllowedInEmbeddedPlayer || ErrorCode == YouTubeErrorCode.NotAllowedInEmbeddedPlayerDisguise)
        {
            throw new NotPlayableException("The owner of this YouTube video does not allow playing it in other apps.");
        }
    }
}
