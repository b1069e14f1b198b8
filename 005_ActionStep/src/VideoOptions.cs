using System;

/// <summary>Which cuts a scene of an interactive video has.</summary>
[Flags]
public enum VideoOptions
{
    None = 0,
    HasCloseupVideo = 1,
    HasWideVideo = 2
}
