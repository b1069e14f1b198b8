/*
 * Turns UTF-8 lyric data in a numbered, timestamped block format into three parallel lists: block
 * index, time range and text. A three-state machine walks the lines. It expects an index line,
 * then a "start --> end" line, then text lines up to a blank line, which commits the block and
 * resets the state. An index or timestamp that fails to parse logs the stack trace, and Parse
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class LyricsFile
{
    public List<int> LyricPhraseStartIds { get; private set; }
    public List<TimeRange> LyricTimeRanges { get; private set; }
    public List<string> LyricTexts { get; private set; }

    public LyricsFile(List<int> phraseStartIds, List<TimeRange> timeRanges, List<string> texts)
    {
        LyricPhraseStartIds = phraseStartIds;
        LyricTimeRanges = timeRanges;
        LyricTexts = texts;
    }

    public static LyricsFile Parse(byte[] data)
    {
        string text = Encoding.UTF8.GetString(data);
        List<int> phraseStartIds = new List<int>();
        List<TimeRange> timeRanges = new List<TimeRange>();
        List<string> texts = new List<string>();
        // Holds the current block's values until a blank line commits them.
        int index = 0;
        TimeRange timeRange = new TimeRange();
        string content = null;
        ParseState state = ParseState.IndexNumber;
        // Lines are split on both Windows and Unix line endings, whatever the running platform.
        string[] lines = text.Split(new string[]
        {
            "\r\n", "\n"
        }, StringSplitOptions.None);
        foreach (string line in lines)
        {
            switch (state)
            {
                case ParseState.IndexNumber:
                    // Blank lines between blocks are skipped while an index is awaited.
                    if (string.IsNullOrEmpty(line))
                    {
                        break;
                    }
                    try
                    {
                        // A non-numeric line such as "abc" throws here and aborts the whole parse
                        // with null.
                        index = int.Parse(line);
                        state = ParseState.TimeSpan;
                    }
                    catch (Exception e)
                    {
                        YLog.UnityLogger(YLog.Level.Error, e.StackTrace);
                        return null;
                    }
                    break;

                case ParseState.TimeSpan:
                    {
                        string[] parts = line.Split(new string[]
                        {
                            "-->"
                        }, StringSplitOptions.None);
                        // A line without "-->" is ignored, and the state stays the same, so the
                        // next line is tried as the timestamp.
                        if (parts.Length < 2)
                        {
                            break;
                        }
                        try
                        {
                            // The halves keep their surrounding spaces, e.g. "00:00:01,000 " and "
                            // 00:00:04,000"; int.Parse accepts leading and trailing whitespace, so
                            // both succeed.
                            TimeSpan start = ParseTimestamp(parts[0]);
                            TimeSpan end = ParseTimestamp(parts[1]);
                            timeRange = TimeRange.FromStartAndEnd(start, end);
                            state = ParseState.LyricsContent;
                        }
                        catch (Exception ex)
                        {
                            YLog.UnityLogger(YLog.Level.Error, ex.StackTrace);
                            return null;
                        }
                        break;
                    }
                case ParseState.LyricsContent:
                    // When the text ends with a newline, Split yields a final empty element, which
                    // commits the last block; a block still open when the lines run out is not
                    // added.
                    if (string.IsNullOrEmpty(line))
                    {
                        phraseStartIds.Add(index);
                        timeRanges.Add(timeRange);
                        texts.Add(content);
                        index = 0;
                        timeRange = new TimeRange();
                        content = null;
                        state = ParseState.IndexNumber;
                    }
                    else
                    {
                        // Text lines are joined with no separator, so "Hello" and "world" become
                        // "Helloworld".
                        content += line;
                    }
                    break;
            }
        }
        return new LyricsFile(phraseStartIds, timeRanges, texts);
    }

    /// <summary>
    /// Expects "hh:mm:ss,mmm". A missing colon or comma throws an index exception, which Parse
    /// catches.
    /// </summary>
    static TimeSpan ParseTimestamp(string timestamp)
    {
        string[] parts = timestamp.Split(new char[]
        {
            ':'
        });
        string[] secondParts = parts[2].Split(new char[]
        {
            ','
        });
        string seconds = secondParts[0];
        string milliseconds = secondParts[1];
        int hourValue = int.Parse(parts[0]);
        int minuteValue = int.Parse(parts[1]);
        int secondValue = int.Parse(seconds);
        int millisecondValue = int.Parse(milliseconds);
        // For example, "01:02:03,450" gives 1 h 2 min 3 s 450 ms, with zero days.
        return new TimeSpan(0, hourValue, minuteValue, secondValue, millisecondValue);
    }

    enum ParseState
    {
        IndexNumber,
        TimeSpan,
        LyricsContent
    }
}
