/*
 * Turns stored EventData records into runtime interactive events. The list overload of Convert
 * passes each element to the single-event Convert. That overload picks one Convert_ method by the
 * first non-null payload. ConvertGeneric runs separately, collecting GenericActionData events
 * through Convert_GenericAction. Several converters add offsets stored relative to EventStart to
 * get absolute video times, and GetPauseTimes does this for pauses. The class keeps no state, so
 * calls can come in any order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public static class InteractiveVideoEventActionConverter
{
    /// <summary>
    /// A null list gives an empty list. Events that convert to null are left out, so output
    /// positions can differ from input positions.
    /// </summary>
    public static List<InteractiveVideoMenuPage.IInteractiveEvent> Convert(List<EventData> events)
    {
        List<InteractiveVideoMenuPage.IInteractiveEvent> EventBaseList = new List<InteractiveVideoMenuPage.IInteractiveEvent>();
        if (events == null)
            return EventBaseList;
        for (int index = 0; index < events.Count; index++)
        {
            // Overload resolution on EventData picks the single-event Convert. That overload
            // returns null for unrecognised events, and the null check below drops them.
            var conversionResult = Convert(events[index]);
            if (conversionResult != null)
            {
                EventBaseList.Add(conversionResult);
            }
        }

        return EventBaseList;
    }

    /// <summary>
    /// Takes every event with GenericActionData, whatever other payloads it also has.
    /// </summary>
    public static List<GenericActionEventBase> ConvertGeneric(List<EventData> events)
	{
		List<GenericActionEventBase> genericActionEvents = new List<GenericActionEventBase>();
        if (events == null)
            return genericActionEvents;
        for (int index = 0; index < events.Count; index++)
		{
			// Filtering here means Convert_GenericAction never receives an event without
			// GenericActionData. It reads that payload's Actions with no null check.
			if(events[index].GenericActionData != null)
			{
                GenericActionEventBase result = Convert_GenericAction(events[index]);
				if(result != null)
				{
					genericActionEvents.Add(result);
				}
			}
		}

        return genericActionEvents;
	}

	/// <summary>
	/// Only the first non-null payload in this order is used. An event carrying only
	/// GenericActionData yields null here and is handled by ConvertGeneric instead.
	/// </summary>
	public static InteractiveVideoMenuPage.IInteractiveEvent Convert(EventData gameEvent)
    {
        // The order of these checks decides the type. For example, an event carrying both Options
        // and MiniGame becomes an options event, and its MiniGame is ignored.
        if (gameEvent.Options != null)
        {
            return Convert_Options(gameEvent);
        }
        else if (gameEvent.MiniGame != null)
        {
            return Convert_Minigame(gameEvent);
        }
		else if (gameEvent.PitchDrawingData != null)
		{
			return Convert_PitchDrawer(gameEvent);
		}
		else if (gameEvent.ChaseNote != null)
		{
			return Convert_ChaseVoiceNote(gameEvent);
		}
		else if (gameEvent.SongData != null)
		{
			return Convert_SongData(gameEvent);
		}
		else if(gameEvent.SongSelectionData != null)
		{
			return Convert_SongSelection(gameEvent);
		}
		else if (gameEvent.SpectrogramData != null)
		{
			return Convert_SpectrogramData(gameEvent);
		}

		// Callers of this overload must handle null. Only the list overload above filters it out.
		return null;
    }

    /// <summary>
    /// Pause offsets are added to EventStart to give absolute video times. For example, start 30 s
    /// with offsets 2 s and 5 s gives 32 s and 35 s.
    /// </summary>
    private static List<TimeSpan> GetPauseTimes(EventData gameEvent)
    {
        var pauseTimes = new List<TimeSpan>();
        // A null PauseOffsets gives an empty list rather than null. WideModeEvent.Update treats an
        // empty list as having no pauses.
        if (gameEvent.PauseOffsets != null)
        {
            for (int i = 0; i < gameEvent.PauseOffsets.Count; ++i)
            {
                pauseTimes.Add(gameEvent.EventStart + gameEvent.PauseOffsets[i]);
            }
        }
        return pauseTimes;
    }

    public static InteractiveVideoMenuPage.IInteractiveEvent Convert_Options(EventData gameEvent)
    {
        // LoopStart becomes EventStart plus the stored LoopStart. LoopDuration receives EventStart
        // + LoopStart + LoopDuration. For example, 10 s, 2 s and 3 s give 12 s and 15 s.
        return new IVWidgetListAnimationEvent()
        {
            ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
            PauseTimes = GetPauseTimes(gameEvent),
            LoopStart = gameEvent.EventStart + gameEvent.LoopStart,
            LoopDuration = gameEvent.EventStart + gameEvent.LoopStart + gameEvent.LoopDuration,
            HasLoop = gameEvent.LoopDuration > TimeSpan.Zero,
            DisplayedOptions = gameEvent.Options

        };
    }

    /// <summary>
    /// Uses the same timing scheme as the options event. No MiniGame contents are passed on, so
    /// only the timing reaches the runtime event.
    /// </summary>
    public static InteractiveVideoMenuPage.IInteractiveEvent Convert_Minigame(EventData gameEvent)
    {
        return new IVVocalCalibratorEvent()
        {
            ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
            PauseTimes = GetPauseTimes(gameEvent),
            LoopStart = gameEvent.EventStart + gameEvent.LoopStart,
            LoopDuration = gameEvent.EventStart + gameEvent.LoopStart + gameEvent.LoopDuration,
            HasLoop = gameEvent.LoopDuration > TimeSpan.Zero
        };
    }

	/// <summary>
	/// The drawing window starts at EventStart and lasts PitchDrawingData.Duration. For example,
	/// start 40 s and duration 6 s give 40 s to 46 s. No pauses or loop are set.
	/// </summary>
	public static InteractiveVideoMenuPage.IInteractiveEvent Convert_PitchDrawer(EventData gameEvent)
    {
        return new PitchDrawerEvent()
        {
            ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
			DrawingTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventStart + gameEvent.PitchDrawingData.Duration)
        };
    }

	public static InteractiveVideoMenuPage.IInteractiveEvent Convert_ChaseVoiceNote(EventData gameEvent)
	{
		// No loop fields are set for chase notes, only pauses.
		return new WideModeEvent()
		{
			ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
			ChaseNotedata = gameEvent.ChaseNote,
			PauseTimes = GetPauseTimes(gameEvent)
		};
	}

	/// <summary>
	/// No pauses or loop are set. JumpPosition takes EventEnd, the same value that ends
	/// ActiveTimeRange.
	/// </summary>
	public static InteractiveVideoMenuPage.IInteractiveEvent Convert_SongData(EventData gameEvent)
	{
		return new IVSongEvent()
		{
			SongData = gameEvent.SongData,
			ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
			JumpPosition = gameEvent.EventEnd
		};
	}

	/// <summary>
	/// Uses the same loop and pause derivation as the options event. The selection list is passed
	/// by reference, not copied.
	/// </summary>
	public static InteractiveVideoMenuPage.IInteractiveEvent Convert_SongSelection(EventData gameEvent)
	{
		return new IVSongSelectionEvent()
		{
			ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
			DisplayedSongData = gameEvent.SongSelectionData,
			PauseTimes = GetPauseTimes(gameEvent),
			LoopStart = gameEvent.EventStart + gameEvent.LoopStart,
			LoopDuration = gameEvent.EventStart + gameEvent.LoopStart + gameEvent.LoopDuration,
			HasLoop = gameEvent.LoopDuration > TimeSpan.Zero
		};
	}

	/// <summary>
	/// Unlike pause and loop offsets, the spectrogram's TimeStart and TimeEnd are used as absolute
	/// times, with nothing added to EventStart. The editor clamps them into the event bounds when
	/// it creates them.
	/// </summary>
	public static InteractiveVideoMenuPage.IInteractiveEvent Convert_SpectrogramData(EventData gameEvent)
	{
		return new IVSpectrogramEvent()
		{
			SweepDuration = gameEvent.SpectrogramData.SweepDuration,
			ActiveTimeRange = TimeRange.FromStartAndEnd(gameEvent.EventStart, gameEvent.EventEnd),
			DrawingTimeRange = TimeRange.FromStartAndEnd(gameEvent.SpectrogramData.TimeStart, gameEvent.SpectrogramData.TimeEnd),
		};
	}

	/// <summary>
	/// Only pauses and the action list are set, and ActiveTimeRange is left unset. Actions is
	/// assigned by reference, so later edits to the stored list show up in the runtime event.
	/// </summary>
	public static GenericActionEventBase Convert_GenericAction(EventData gameEvent)
	{
		return new GenericActionEventBase()
		{
			PauseTimes = GetPauseTimes(gameEvent),
			Actions = gameEvent.GenericActionData.Actions
		};
	}
}
