/*
 * Connects autopause notifications to the AutoPauseHint popup. HandleAutoPauseStatus shows the
 * hint for a waiting event at the position the caller's query returns, and hides it otherwise.
 * HandleReposition runs the query again for the remembered event. displayedEvent is the shared
 * state between these calls.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using States;
using TabNotation;
using FretsAndActions;
using Drasaren.WelEvaluator;

public static class AutoPauseHintAdaptor
{
    private static ExerciseEvent displayedEvent;

    private static MainGameplayController.OnExitMainGameplayAction exitAction;
    private static MainGameplayController.OnExitMainGameplayAction showAction;

    public delegate Vector2? PositionQueryFunction(ExerciseEvent exerciseEvent);

    public static void Register()
    {
        // Removing before adding keeps a single subscription even if Register runs more than once.
        MainGameplayController.OnExitMainGameplay -= HandleExitMainGameplay;
        MainGameplayController.OnExitMainGameplay += HandleExitMainGameplay;
    }

    private static void HandleExitMainGameplay()
    {
        AutoPauseHint.Hide();
        // Clearing this stops HandleReposition from moving a hint that has been hidden.
        displayedEvent = null;
    }

    public static void HandleAutoPauseStatus(AutoPauseArgs args, PositionQueryFunction query)
    {
        if (!MainGameplayController.Instance.InMainGamePlay)
        {
            return;
        }

        if (args.Event.Type.IsMetaEvent())
        {
            return;
        }

        if (args.Waiting)
        {
            // If query returns null, Reposition places the hint at TopRightPosition without its
            // chevron.
            AutoPauseHint.Show(args.Event, query(args.Event));
            displayedEvent = args.Event;
        }
        else
        {
            // When the event is no longer waiting, the hint is hidden the same way as on leaving
            // gameplay.
            HandleExitMainGameplay();
        }
    }

    public static void HandleReposition(PositionQueryFunction query)
    {
        if (!MainGameplayController.Instance.InMainGamePlay)
        {
            return;
        }

        if (!AutoPauseHint.Visible.Value || displayedEvent == null)
        {
            return;
        }

        AutoPauseHint.Instance.Reposition(query(displayedEvent));
    }
}
