/*
 * Edits a generic video-editor event as a list of text actions, each shown as a button in
 * actionsPanel and kept index-aligned in actions and actionsButtons. Show opens the page and,
 * while the video editor page is visible, either loads the current event's timing into the sliders
 * and its actions into buttons or sets up sliders with no event data; otherwise it closes at once.
 * Adding or clicking an action opens the popup page, whose result comes back through
 * CreateActionObject, with currentActionIndex telling an edit from an add. Save hands the slider
 * timing and the action list to the data handler, then runs the discard path, which clears the
 * current event, closes and fires the end callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class VideoEditorGenericEventMenuPage : AnimatedMenuPage<VideoEditorGenericEventMenuPage>
{
    private static readonly VideoEditorMenuPage.SliderFlags config = VideoEditorMenuPage.SliderFlags.EventSlider | VideoEditorMenuPage.SliderFlags.PauseHandler;

    [SerializeField]
    private RectTransform actionsPanel;
    [SerializeField]
    private Button actionOutlinePrefab;

    private const string EventGenericText = "Generic";

    private VideoEditorDataHandler editorDataHandler;

    private Action onEndCallback;

    private List<Button> actionsButtons;
    private List<string> actions;

    private int? currentActionIndex;
    /// <summary>
    /// Number of panel children present before any action button; subtracting it from a button's
    /// sibling index gives that button's position in actions.
    /// </summary>
    private int startingIndex;

    protected override void Awake()
    {
        base.Awake();
        this.actionsButtons = new List<Button>();
        this.actions = new List<string>();

        this.startingIndex = this.actionsPanel.childCount;
    }

    public static void Show(VideoEditorDataHandler editorDataHandler, Action onEndCallback)
    {
        var page = CreateInstance();
        page.ShowInstance(editorDataHandler, onEndCallback);
    }

    private void ShowInstance(VideoEditorDataHandler editorDataHandler, Action onEndCallback)
    {
        this.onEndCallback = onEndCallback;

        this.editorDataHandler = editorDataHandler;

        this.Open();

        if (VideoEditorMenuPage.Visible.Value)
        {
            if (this.editorDataHandler.CurrentEvent != null)
            {
                this.LoadEvent();
            }
            else
            {
                VideoEditorMenuPage.Instance.SetupSliders(config);
            }
        }
        else
        {
            this.Close();
        }
    }

    public static void Hide()
    {
        var page = Instance;
        page.Close();
    }

    public void ShowPopup()
    {
        VideoEditorGenericPopupMenuPage.Show(string.Empty, this.CreateActionObject);
    }

    /// <summary>
    /// Receives the popup result. With an edit pending, an empty string deletes that action's
    /// button and entry, and any other text renames it; the pending index is then cleared so the
    /// next result is an add. With no edit pending, the text becomes a new action.
    /// </summary>
    private void CreateActionObject(string eventData)
    {
        if (this.currentActionIndex != null)
        {
            if (eventData == string.Empty)
            {
                var prototype = this.actionsButtons[this.currentActionIndex.Value];
                GameObject.Destroy(prototype.gameObject);

                this.actions.RemoveAt(this.currentActionIndex.Value);
                this.actionsButtons.RemoveAt(this.currentActionIndex.Value);
            }
            else
            {
                var prototype = this.actionsButtons[this.currentActionIndex.Value];
                prototype.GetComponentInChildren<Text>().text = eventData;

                this.actions[this.currentActionIndex.Value] = eventData;
            }

            this.currentActionIndex = null;
        }
        else
        {
            this.InstantiateAction(eventData);
        }
    }

    private void InstantiateAction(string eventData)
    {
        var option = this.actionsPanel.InstantiateAndPrepare(this.actionOutlinePrefab);
        option.GetComponentInChildren<Text>().text = eventData;
        option.onClick.AddListener(() => this.ModifyOption(option.transform));

        this.actions.Add(eventData);
        this.actionsButtons.Add(option);
    }

    public void ModifyOption(Transform self)
    {
        // For example, with 2 children before the action buttons and this button at sibling index
        // 4, index is 2, the third action; results out of range are ignored.
        var index = self.GetSiblingIndex() - this.startingIndex;

        if (index >= 0 && index < this.actions.Count)
        {
            this.currentActionIndex = index;
            var actionName = this.actions[this.currentActionIndex.Value];

            VideoEditorGenericPopupMenuPage.Show(actionName, this.CreateActionObject);
        }
    }

    private void LoadEvent()
    {
        // Pause offsets are stored relative to the event start, but the sliders take absolute
        // times, so a start of 10s and an offset of 2s give a pause at 12s.
        var pauseTimes = new List<TimeSpan>();
        for (int i = 0; i < this.editorDataHandler.CurrentEvent.PauseOffsets.Count; i++)
        {
            pauseTimes.Add(this.editorDataHandler.CurrentEvent.EventStart + this.editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }
        var eventData = new VideoEditorMenuPage.EventTimingData(this.editorDataHandler.CurrentEvent.EventStart, this.editorDataHandler.CurrentEvent.EventEnd, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, pauseTimes);

        this.LoadButtons();

        VideoEditorMenuPage.Instance.SetupSliders(config, eventData);
        VideoEditorMenuPage.Instance.SetCurrentEventText(EventGenericText);
    }

    private void LoadButtons()
    {
        var genericActionData = this.editorDataHandler.CurrentEvent.GenericActionData;

        // Each entry goes through CreateActionObject, which adds a new button only while
        // currentActionIndex is null.
        for (int i = 0; i < genericActionData.Actions.Count; i++)
        {
            string buttonText = genericActionData.Actions[i];
            this.CreateActionObject(buttonText);
        }
    }

    public void OnSaveEventPressed()
    {
        if (VideoEditorMenuPage.Visible.Value)
        {
            var data = VideoEditorMenuPage.Instance.EventData;
            this.editorDataHandler.OnSaveGenericEvent(data.StartTime, data.EndTime, data.PauseTimes, this.actions);
            // After saving, reuses the discard path to clear the current event, reset the sliders,
            // close the page and run the end callback.
            this.OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        this.editorDataHandler.CurrentEvent = null;

        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        }

        this.Close();
        if (this.onEndCallback != null)
        {
            this.onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        this.OnDiscardEventPressed();
    }
}
