using System;

/// <summary>
/// How the annotations of one group (registered under a tag) behave together.
/// </summary>
[Flags]
public enum AnnotationGroupProperties
{
    None = 0,
    /// <summary>Dismissing one annotation of the group hides them all.</summary>
    SingleMemberDismissesAll = 1,
}
