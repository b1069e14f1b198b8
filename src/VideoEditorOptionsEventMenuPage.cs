/*
 * Edits the option buttons and timing of the current event in the video editor. ShowInstance opens
 * the page. If the editor is visible, it loads the event's pause and loop times into the editor
 * sliders and builds one UI button per stored option from its action string; otherwise it closes
 * again. Adding or editing a button goes through VideoEditorOptionsPopupMenuPage, whose result
 * comes back to CreateButtonObject, where currentButtonIndex decides between appending and
 * replacing. Save writes the slider times and button data back to the handler, then ends the same
 * way Back does.
 */
using System;
using System.Collections.Generic;
using Evaluation;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

public class VideoEditorOptionsEventMenuPage : AnimatedMenuPage<VideoEditorOptionsEventMenuPage>
{
    /// <summary>
    /// The popup casts a dropdown int to this enum, so member order fixes the numeric codes, from
    /// None = 0 to Continue = 4.
    /// </summary>
    public enum OptionActions
    {
        None,
        Completion,
        Goto,
        ShowVideo,
        Continue
    }

    public struct OptionAction
    {
        public OptionActions Type;
        public string ExtraData;
    }

    public struct ButtonData
    {
        public string Name;
        public bool Filled;
        /// <summary>
        /// Serialized action string, for example "[continue]", which LoadButtons parses back into
        /// Data.
        /// </summary>
        public string Action;

        public OptionAction Data;

        public ButtonData(string name, bool filled, string action, OptionAction data)
        {
            Name = name;
            Filled = filled;
            Action = action;
            Data = data;
        }
    }

    #region Properties

    private static VideoEditorMenuPage.SliderFlags config =
        VideoEditorMenuPage.SliderFlags.EventSlider | VideoEditorMenuPage.SliderFlags.LoopSlider |
        VideoEditorMenuPage.SliderFlags.PauseHandler;

    #endregion

    #region Fields

    [SerializeField] private RectTransform buttonsPanel;
    [SerializeField] private Button optionFilledButtonPrefab;
    [SerializeField] private Button optionOutlineButtonPrefab;

    private const string EventOptionsText = "Options";

    private VideoEditorDataHandler editorDataHandler;

    private Action onEndCallback;

    /// <summary>
    /// buttons and buttonsData share indexes, and each button's click listener captures its index
    /// into both lists.
    /// </summary>
    private List<Button> buttons;
    private List<ButtonData> buttonsData;

    /// <summary>
    /// Index of the button being edited in the popup. When it is null, the next popup result
    /// creates a new button.
    /// </summary>
    private int? currentButtonIndex;

    #endregion

    #region Methods

    protected override void Awake()
    {
        base.Awake();
        buttons = new List<Button>();
        buttonsData = new List<ButtonData>();
    }

    public static void Show(VideoEditorDataHandler editorDataHandler, Action onEndCallback)
    {
        CreateInstance().ShowInstance(editorDataHandler, onEndCallback);
    }

    private void ShowInstance(VideoEditorDataHandler editorDataHandler, Action onEndCallback)
    {
        this.onEndCallback = onEndCallback;
        this.editorDataHandler = editorDataHandler;
        Open();

        // Without a visible editor there are no sliders to set up, so the page closes right after
        // opening.
        if (VideoEditorMenuPage.Visible.Value)
        {
            if (this.editorDataHandler.CurrentEvent != null)
                LoadEvent();
            else
                VideoEditorMenuPage.Instance.SetupSliders(config);
        }
        else
            Close();
    }

    public static void Hide()
    {
        Instance.Close();
    }

    public void ShowPopup()
    {
        VideoEditorOptionsPopupMenuPage.Show(editorDataHandler, null, CreateButtonObject);
    }

    private void CreateButtonObject(ButtonData? buttonData)
    {
        if (buttonData == null)
        {
            // A null result means the popup was backed out of. Clearing the index makes the next
            // result add a button instead of editing this one.
            currentButtonIndex = null;
            return;
        }

        if (!currentButtonIndex.HasValue)
            InstantiateButton(buttonData.Value);
        else
        {
            // Holds the old Filled value, and comparing it with the new one decides whether the
            // prefab must change.
            var fillChanged = buttonsData[currentButtonIndex.Value].Filled;
            buttonsData[currentButtonIndex.Value] = buttonData.Value;
            if (fillChanged != buttonData.Value.Filled)
                InstantiateButton(buttonData.Value, false);
            else
            {
                var buttonObject = buttons[currentButtonIndex.Value];
                buttonObject.GetComponentInChildren<Text>().text = buttonData.Value.Name;
            }

            currentButtonIndex = null;
        }
    }

    private void InstantiateButton(ButtonData buttonData, bool add = true)
    {
        var buttonObject = InstantiateExtensions.InstantiateAndPrepare<Button>(
            buttonsPanel, buttonData.Filled ? optionFilledButtonPrefab : optionOutlineButtonPrefab);
        buttonObject.GetComponentInChildren<Text>().text = buttonData.Name;

        // Read before the Add below, so it equals the new entry's position: with three buttons it
        // is 3.
        var index = buttonsData.Count;
        if (add)
        {
            buttonObject.onClick.AddListener(() => { ModifyOption(index); });
            buttons.Add(buttonObject);
            buttonsData.Add(buttonData);
        }
        else if (currentButtonIndex.HasValue)
        {
            var prevButtonObject = buttons[currentButtonIndex.Value];
            // The new button is created at the end of the panel. Moving it to the old sibling
            // index keeps the order of the options on screen.
            var prevSiblingIndex = prevButtonObject.transform.GetSiblingIndex();

            var replacedIndex = currentButtonIndex.Value;
            buttonObject.onClick.AddListener(() => { ModifyOption(replacedIndex); });
            // The caller has already updated buttonsData, so only the button list needs the swap.
            buttons[currentButtonIndex.Value] = buttonObject;
            Destroy(prevButtonObject.gameObject);
            buttonObject.transform.SetSiblingIndex(prevSiblingIndex);
        }
    }

    public void ModifyOption(int index)
    {
        if (index < buttonsData.Count)
        {
            currentButtonIndex = index;
            var data = buttonsData[currentButtonIndex.Value];
            VideoEditorOptionsPopupMenuPage.Show(editorDataHandler, data, CreateButtonObject);
        }
        // Else, it was a short call and there is no button to modify
    }

    private void LoadEvent()
    {
        var tmpList = new List<TimeSpan>();
        for (var i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; i++)
        {
            // Pause offsets are stored relative to EventStart, while the sliders take absolute
            // times: an offset of 2s on an event starting at 10s becomes 12s.
            tmpList.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        // The loop end is derived as LoopStart + LoopDuration, for example 5s + 3s = 8s.
        var eventData = new VideoEditorMenuPage.EventTimingData(editorDataHandler.CurrentEvent.EventStart,
            editorDataHandler.CurrentEvent.EventEnd, TimeSpan.Zero, TimeSpan.Zero,
            editorDataHandler.CurrentEvent.LoopStart,
            editorDataHandler.CurrentEvent.LoopStart + editorDataHandler.CurrentEvent.LoopDuration, tmpList);

        LoadButtons();
        VideoEditorMenuPage.Instance.SetupSliders(config, eventData);
        VideoEditorMenuPage.Instance.SetCurrentEventText(EventOptionsText);
    }

    private void LoadButtons()
    {
        var options = editorDataHandler.CurrentEvent.Options;
        // Each stored option is appended through CreateButtonObject, which adds rather than
        // replaces only while currentButtonIndex is null.
        for (var i = 0; i < options.Count; i++)
        {
            var buttonAction = options[i].ButtonAction;
            OptionAction action;
            action = new OptionAction();
            if (buttonAction.StartsWith("[goto]:"))
            {
                action.Type = OptionActions.Goto;
                // Splitting at the first colon only keeps the colons inside the payload, so
                // "[goto]:00:01:30" yields ExtraData "00:01:30".
                var actionContent = buttonAction.Split(new[] {':'}, 2);
                if (actionContent.Length > 1)
                {
                    action.ExtraData = actionContent[1];
                }
            }
            else if (buttonAction.StartsWith("[video]:"))
            {
                action.Type = OptionActions.ShowVideo;
                var actionContent = buttonAction.Split(new[] {':'}, 2);
                if (actionContent.Length > 1)
                {
                    action.ExtraData = actionContent[1];
                }
            }
            else if (buttonAction.StartsWith("[completion]:1"))
            {
                action.Type = OptionActions.Completion;
            }
            else if (buttonAction.StartsWith("[continue]"))
            {
                action.Type = OptionActions.Continue;
            }
            else
            {
                // An unrecognised action string becomes a None action, but the raw string is still
                // kept in ButtonData.Action.
                action = new OptionAction();
            }

            var button = new ButtonData(options[i].ButtonTitle, options[i].IsFilledButton, options[i].ButtonAction,
                action);
            CreateButtonObject(button);
        }
    }

    public void OnSaveEventPressed()
    {
        if (VideoEditorMenuPage.Visible.Value)
        {
            // Times are read from the sliders, not from the loaded event, so the slider edits are
            // what get saved.
            var eventData = VideoEditorMenuPage.Instance.EventData;
            editorDataHandler.UpdateCurrentEvent(eventData.StartTime, eventData.EndTime, eventData.PauseTimes,
                eventData.LoopStart, eventData.LoopEnd, buttonsData.ToArray());
            // Saving ends through the discard path, which clears CurrentEvent, closes the page and
            // fires onEndCallback.
            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        editorDataHandler.CurrentEvent = null;
        if (VideoEditorMenuPage.Visible.Value)
            VideoEditorMenuPage.Instance.SetupSliders(VideoEditorMenuPage.SliderFlags.None);
        Close();
        onEndCallback?.Invoke();
    }

    public override void OnBackPressed()
    {
        // Back drops unsaved edits and does not call base.OnBackPressed, because closing happens
        // inside OnDiscardEventPressed.
        OnDiscardEventPressed();
    }

    #endregion
}
