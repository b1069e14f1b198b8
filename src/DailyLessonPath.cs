/*
 * Shows the home page and, when daily lessons are enabled, presses the home page's main action
 * button once that page becomes visible.
 */
using System;
using UniRx;

public class DailyLessonPath : DeepLinkPath
{
    public override void Follow(string origin)
    {
        ShowHome();

        if (VariableDeclarations.Retention.DailyLesson)
        {
            // Only the first visibility value counts, and a false value presses nothing.
            MenuPage<HomeMenuPage>.Visible.Take(1).Timeout(TimeSpan.FromSeconds(2)).Subscribe(visible =>
            {
                if (visible) MenuPage<HomeMenuPage>.Instance.MainActionButton.onClick.Invoke();
            });
        }
    }
}
