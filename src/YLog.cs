using System;

/// <summary>
/// A named logger writing through Unity's Debug log. Each logger has a minimum level: messages
/// below it are dropped. Release sits between Info and Warning, so a logger at Release keeps
/// release-time information (ReleaseInfo), warnings and errors.
/// </summary>
public class YLog
{
    /// <summary>
    /// Severity, lowest first. The upper-case and long names are other spellings of the same
    /// levels.
    /// </summary>
    public enum Level
    {
        Verbose,
        Debug,
        Info,
        Release,
        Warning,
        Error,

        DEBUG = Debug,
        INFO = Info,
        Information = Info,
        WARNING = Warning,
        Warn = Warning,
        ERROR = Error
    }

    readonly string name;
    readonly Level minimumLevel;

    public YLog(string name, Level minimumLevel = Level.Debug)
    {
        this.name = name;
        this.minimumLevel = minimumLevel;
    }

    public void ReleaseInfo(string format, params object[] args)
    {
        Write(Level.Release, format, args);
    }

    public void Warning(string format, params object[] args)
    {
        Write(Level.Warning, format, args);
    }

    public void Error(string format, params object[] args)
    {
        Write(Level.Error, format, args);
    }

    void Write(Level level, string format, object[] args)
    {
        if (level < minimumLevel)
        {
            return;
        }
        var message = args == null || args.Length == 0 ? format : string.Format(format, args);
        UnityLogger(level, "[" + name + "] " + message);
    }

    /// <summary>
    /// Writes one message at the given level: errors to the error log, warnings to the warning
    /// log, everything else to the plain log.
    /// </summary>
    public static void UnityLogger(Level level, string message)
    {
        if (level >= Level.Error)
        {
            UnityEngine.Debug.LogError(message);
        }
        else if (level >= Level.Warning)
        {
            UnityEngine.Debug.LogWarning(message);
        }
        else
        {
            UnityEngine.Debug.Log(message);
        }
    }
}
