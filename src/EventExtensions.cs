/*
 * Converts stored VideoEvent records into the runtime commands the interactive video page drives.
 * Each event becomes one command type, chosen by which payload it carries. Times stored as float
 * seconds relative to the video are turned into TimeSpans, and pause offsets stored relative to
 * the event start are made absolute. Events with no recognised payload produce no command.
 */
using System.Collections.Generic;

public static class EventExtensions
{
    /// <summary>
    /// A null list gives an empty list. Events for which ToCommand returns null are dropped, so the
    /// result can be shorter than the input.
    /// </summary>
    public static List<InteractiveVideoMenuPage.ICommand> ToCommands(List<VideoEvent> events)
    {
        List<InteractiveVideoMenuPage.ICommand> commands = new List<InteractiveVideoMenuPage.ICommand>();

        if(events == null)
            return commands;

        for(int i = 0; i < events.Count; i++)
        {
            var eventCommand = events[i].ToCommand();
            if (eventCommand != null)
            {
                commands.Add(eventCommand);
            }
        }

        return commands;
    }

    /// <summary>
    /// The payload checks run in a fixed priority order, and the first non-null one decides the
    /// command. An event carrying both Options and ChaseNote therefore becomes an option menu, and
    /// the chase note is ignored.
    /// </summary>
    public static InteractiveVideoMenuPage.ICommand ToCommand(this VideoEvent videoEvent)
    {
        if(videoEvent.Options != null)
        {
            return ToOptionMenuCommand(videoEvent);
        }

        else if(videoEvent.MiniGame != null)
        {
            return ToPlayerChoiceCommand(videoEvent);
        }

        else if(videoEvent.PitchDrawingData != null) 
        {
            return ToDrawingCommand(videoEvent);
        }
        
        else if(videoEvent.ChaseNote != null)
        {
            return ToChaseNoteCommand(videoEvent);
        }

        else if (videoEvent.SongData != null)
        {
            return ToSongEndCommand(videoEvent);
        }

        else if (videoEvent.SongSelectionData != null)
        {
            return ToSongSelectionCommand(videoEvent);
        }
        else if (videoEvent.SpectrogramData != null)
        {
            return ToSpectrogramCommand(videoEvent);
        }

        else
            return null;
    }

    /// <summary>
    /// Offsets are relative to EventStart. With EventStart 10 and offsets [2, 4.5], the result is
    /// 12s and 14.5s. Null offsets give an empty list, which the commands treat as having no
    /// pauses.
    /// </summary>
    private static List<System.TimeSpan> ToPauseTimes(VideoEvent videoEvent)
    {
        List<System.TimeSpan> finalTimes = new List<System.TimeSpan>();

        if (videoEvent.PauseOffsets!=null)
        {
            for (int i = 0; i < videoEvent.PauseOffsets.Count; i++)
                finalTimes.Add(System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.PauseOffsets[i]));
        }

        return finalTimes;
    }
    
    /// <summary>
    /// LoopStart becomes absolute (EventStart + LoopStart). The LoopDuration property receives the
    /// absolute loop end, EventStart + LoopStart + LoopDuration. For example, 10 + 2 + 3 gives 15s.
    /// HasLoop is true only when the stored duration is positive, and the editor stores 0 when the
    /// loop start lies outside the event.
    /// </summary>
    public static InteractiveVideoMenuPage.ICommand ToOptionMenuCommand(this VideoEvent videoEvent)
    {
        return new OptionMenuCommand() {
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            PauseTimes= ToPauseTimes(videoEvent),
            LoopStart= System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.LoopStart),
            LoopDuration= System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.LoopStart + videoEvent.LoopDuration),
            HasLoop= videoEvent.LoopDuration > 0f,
            DisplayedOptions = videoEvent.Options,
        };
    }

    public static InteractiveVideoMenuPage.ICommand ToPlayerChoiceCommand(this VideoEvent videoEvent)
    {
        return new PlayerChoiceCommand() {
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            PauseTimes = ToPauseTimes(videoEvent),
            LoopStart = System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.LoopStart),
            LoopDuration = System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.LoopStart + videoEvent.LoopDuration),
            HasLoop = videoEvent.LoopDuration > 0f,
        };
    }

    /// <summary>
    /// DrawingTimeRange is taken from the payload's own TimeStart/TimeEnd without adding
    /// EventStart, so those values are absolute video seconds, as the editor's clamping into the
    /// event range also implies.
    /// </summary>
    public static InteractiveVideoMenuPage.ICommand ToDrawingCommand(this VideoEvent videoEvent)
    {
        return new PitchDrawingCommand()
        {
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            DrawingTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.PitchDrawingData.TimeStart), System.TimeSpan.FromSeconds(videoEvent.PitchDrawingData.TimeEnd))
        };
    }
    
    public static InteractiveVideoMenuPage.ICommand ToChaseNoteCommand(this VideoEvent videoEvent)
    {
        return new ChaseNoteCommand()
        {
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            ChaseNotedata = videoEvent.ChaseNote,
            PauseTimes = ToPauseTimes(videoEvent)
        };
    }

    /// <summary>
    /// JumpPosition is the raw event end in float seconds, not a TimeSpan.
    /// </summary>
    public static InteractiveVideoMenuPage.ICommand ToSongEndCommand(this VideoEvent videoEvent)
    {
        return new SongPlayCommand()
        {
            SongData = videoEvent.SongData,
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            JumpPosition = videoEvent.EventEnd
        };
    }

    public static InteractiveVideoMenuPage.ICommand ToSongSelectionCommand(this VideoEvent videoEvent)
    {
        return new SongSelectionCommand() {
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            DisplayedSongData = videoEvent.SongSelectionData,
            PauseTimes = ToPauseTimes(videoEvent),
            LoopStart = System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.LoopStart),
            LoopDuration = System.TimeSpan.FromSeconds(videoEvent.EventStart + videoEvent.LoopStart + videoEvent.LoopDuration),
            HasLoop = videoEvent.LoopDuration > 0f,
        };
    }
    
    /// <summary>
    /// Same shape as the pitch drawing conversion, plus the sweep duration copied unchanged from
    /// the spectrogram payload.
    /// </summary>
    public static InteractiveVideoMenuPage.ICommand ToSpectrogramCommand(this VideoEvent videoEvent)
    {
        return new SpectrogramDrawingCommand
        {
            SweepDuration = videoEvent.SpectrogramData.SweepDuration,
            ActiveTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.EventStart), System.TimeSpan.FromSeconds(videoEvent.EventEnd)),
            DrawingTimeRange = TimeRange.FromStartAndEnd(System.TimeSpan.FromSeconds(videoEvent.SpectrogramData.TimeStart), System.TimeSpan.FromSeconds(videoEvent.SpectrogramData.TimeEnd))
        };
    }
}
