/*
 * Activates the interpretation object each time this screen is enabled, or when
 * SwitchToInterpretation is called, and caches the MiniGameMain singleton in Awake.
 */
using UnityEngine;

public class MiniGame_Quiz_RecorderButtonsScreen : MonoBehaviour
{
    public GameObject interprationGameObject = null;
    private MiniGameMain miniGameMain = null;

    private void Awake()
    {
        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;
    }

    private void OnEnable()
    {
        SwitchToInterpretation();
    }

    public void SwitchToInterpretation()
    {
        interprationGameObject.SetActive(true);
    }
}
