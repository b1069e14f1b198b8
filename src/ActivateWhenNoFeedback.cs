using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Keeps its object active only while the gameplay gives the user no feedback (the free lessons'
/// playtime is used up), e.g. the lesson timer on the song timeline.
/// </summary>
public class ActivateWhenNoFeedback : MonoBehaviour
{
    [Inject]
    public void Initialize(IPlaytimeManager playtimeManager)
    {
        playtimeManager.ShowFeedbackToUser
            .Subscribe(showFeedback => gameObject.SetActive(!showFeedback))
            .AddTo(this);
    }
}
