/// <summary>The look a task is played with (Task.Play); Normal is the game's usual look.</summary>
public enum VisualTheme
{
    Normal,
}
