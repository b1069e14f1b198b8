using System.Collections.Generic;

/// <summary>
/// A tutorial shown with the guide overlay (GuideHelper): the guide steps it walks through.
/// </summary>
public abstract class Tutorial
{
    public abstract List<GuideStep> Steps { get; }
}
