/*
 * Each pointer press on this object calls TogglePause(false) on the PauseTriggerHandler injected
 * by Zenject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class PauseTriggerBackground : MonoBehaviour, IPointerDownHandler
{
    private PauseTriggerHandler pauseTriggerHandler;

    [Inject]
    public void Initialize(PauseTriggerHandler pauseTriggerHandler)
    {
        this.pauseTriggerHandler = pauseTriggerHandler;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pauseTriggerHandler.TogglePause(false);
    }
}
