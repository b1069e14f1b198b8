using UnityEngine;

/// <summary>
/// The countdown of a timed mini-game. The general logic creates it with the seconds to start
/// from and the seconds a right answer adds or a wrong one takes, then drives it through its
/// timer events. When the time runs out it raises OnMGTimer_Zero_Screen once.
/// </summary>
public class MiniGameTimer : MonoBehaviour
{
    public delegate void TimerAction();
    public delegate void TimerValueAction(int seconds);

    public static event TimerAction OnMGTimer_Zero_Screen;
    public static event TimerValueAction OnMGTimer_Plus;

    public UILabel label;

    public float SecondsLeft { get; private set; }

    private int maxSeconds;
    private int plusSeconds;
    private int minusSeconds;
    private bool running;

    private void Awake()
    {
        MiniGameGeneralLogic.OnTimer_Reset += ResetTimer;
        MiniGameGeneralLogic.OnTimer_Stop += StopTimer;
        MiniGameGeneralLogic.OnTimer_Increase += Increase;
        MiniGameGeneralLogic.OnTimer_Decrease += Decrease;
    }

    private void OnDestroy()
    {
        MiniGameGeneralLogic.OnTimer_Reset -= ResetTimer;
        MiniGameGeneralLogic.OnTimer_Stop -= StopTimer;
        MiniGameGeneralLogic.OnTimer_Increase -= Increase;
        MiniGameGeneralLogic.OnTimer_Decrease -= Decrease;
    }

    public void Init(int maxSeconds, int plusSeconds, int minusSeconds)
    {
        this.maxSeconds = maxSeconds;
        this.plusSeconds = plusSeconds;
        this.minusSeconds = minusSeconds;
        ResetTimer();
    }

    private void ResetTimer()
    {
        SecondsLeft = maxSeconds;
        running = true;
        ShowTime();
    }

    private void StopTimer()
    {
        running = false;
    }

    private void Increase()
    {
        SecondsLeft += plusSeconds;
        if (OnMGTimer_Plus != null)
            OnMGTimer_Plus(plusSeconds);
        ShowTime();
    }

    private void Decrease()
    {
        SecondsLeft = Mathf.Max(0f, SecondsLeft - minusSeconds);
        ShowTime();
    }

    private void Update()
    {
        if (!running)
            return;
        SecondsLeft = Mathf.Max(0f, SecondsLeft - Time.deltaTime);
        ShowTime();
        if (SecondsLeft <= 0f)
        {
            running = false;
            if (OnMGTimer_Zero_Screen != null)
                OnMGTimer_Zero_Screen();
        }
    }

    private void ShowTime()
    {
        if (label == null)
            return;
        label.text = Mathf.CeilToInt(SecondsLeft).ToString();
        label.color = SecondsLeft <= minusSeconds ? MiniGame.redTimer : MiniGame.whiteTimer;
    }
}
