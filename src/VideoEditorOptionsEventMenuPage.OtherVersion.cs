/*
 * Edits an options event: a time range with pauses and a loop set on the shared editor sliders,
 * plus a list of option buttons, each with a title, a filled or outline style and an action
 * string. ShowInstance opens the page and, if the editor page is visible, loads the current event
 * into the sliders and rebuilds its buttons through LoadButtons. Adding or editing a button goes
 * through the options popup, which calls back into CreateButtonObject. currentButtonIndex, set by
 * ModifyOption, decides whether that call edits an existing button or appends one. Save reads the
 * slider values back and hands them with the button data to the data handler, then runs the
 * discard path, which clears the current event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VideoEditorOptionsEventMenuPage : AnimatedMenuPage<VideoEditorOptionsEventMenuPage>
{
    /// <summary>
    /// Slider set shown for this event type: event range, loop range and pause markers.
    /// </summary>
    static VideoEditorMenuPage.ConfigFlags config = VideoEditorMenuPage.ConfigFlags.EventSlider |
                                                    VideoEditorMenuPage.ConfigFlags.LoopSlider |
                                                    VideoEditorMenuPage.ConfigFlags.PauseHandler;

    /// <summary>
    /// Values the popup edits for one option button: Action is the encoded action string, and Data
    /// is its decoded type and extra value.
    /// </summary>
    public struct ButtonData
    {
        public string Name;
        public bool Filled;
        public string Action;
        public ActionData Data;

        /// <summary>
        /// The arguments map in order to Name, Filled, Action and Data.
        /// </summary>
        public ButtonData(string arg1, bool arg2, string arg3, ActionData data)
        {
            Name = arg1;
            Filled = arg2;
            Action = arg3;
            Data = data;
        }
    }

    public enum ActionType
    {
        None,
        Completion,
        Goto,
        ShowVideo,
        Continue
    }

    /// <summary>
    /// The options popup fills ExtraData with the picked time for Goto, and with the video name and
    /// time joined by a bar for ShowVideo.
    /// </summary>
    public struct ActionData
    {
        public ActionType Type;
        public string ExtraData;
    }

    [SerializeField] private RectTransform       buttonsPanel;
    [SerializeField] private Button              optionFilledButtonPrefab;
    [SerializeField] private Button              optionOutlineButtonPrefab;

    private                  VideoEditorDataHandler  editorDataHandler;
    private                  Action                  onEndCallback;

    /// <summary>
    /// The two lists run in parallel: the same index refers to the same option in both, and the
    /// index captured by each button's click listener points into both.
    /// </summary>
    private List<Button>     buttons;
    private List<ButtonData> buttonsData;

    /// <summary>
    /// Index of the option being edited; null means the next CreateButtonObject call appends a new
    /// button.
    /// </summary>
    private int? currentButtonIndex;

    private const string EventOptionsText = "Options";

    protected override void Awake()
    {
        base.Awake();

        buttons     = new List<Button>();
        buttonsData = new List<ButtonData>();
    }

    public static void Show(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        // Create instance if it doesn't exist
        CreateInstance();
        Instance.ShowInstance(localEditorDataHandler, onEnd);
    }

    void ShowInstance(VideoEditorDataHandler localEditorDataHandler, Action onEnd)
    {
        onEndCallback     = onEnd;
        editorDataHandler = localEditorDataHandler;

        // Open runs before the visibility check, so when the editor page is hidden this page opens
        // and then closes right away.
        Open();

        if (VideoEditorMenuPage.Visible.Value)
        {
            if (editorDataHandler.CurrentEvent != null)
            {
                LoadEvent();
            }
            else
            {
                // With no current event, the sliders come up with this page's config but no
                // values.
                VideoEditorMenuPage.Instance.SetupSliders(config, null);
            }
        }
        else
        {
            Close();
        }
    }

    public static void Hide()
    {
        Instance.Close();
    }

    public void ShowPopup()
    {
        // Passing null data opens a blank popup. Because currentButtonIndex is null at that point,
        // the result is appended as a new button.
        VideoEditorOptionsPopupMenuPage.Show(editorDataHandler, null, CreateButtonObject);
    }

    void CreateButtonObject(ButtonData? data)
    {
        // If data is null, then we want to cancel
        if (data == null)
        {
            // Cancelling also ends any edit started by ModifyOption, so the next result is treated
            // as a new button.
            currentButtonIndex = null;
            return;
        }

        // If there is no index, then we want to create a new button
        if (currentButtonIndex == null)
        {
            InstantiateButton(data.Value);
            return;
        }

        // Store something to compare with
        bool currentFilled  = buttonsData[currentButtonIndex.Value].Filled;
        // The stored data is updated in either case; only how the visible button changes depends
        // on whether the style changed.
        buttonsData[currentButtonIndex.Value] = data.Value;

        // If a different button type was selected then we want to add a new button of that type
        // rather than editing an existing one
        if (currentFilled != data.Value.Filled)
        {
            // Filled and outline buttons come from different prefabs, so a style change needs a
            // new object rather than a label update.
            InstantiateButton(data.Value, false);
        }
        else
        {
            Button button = buttons[currentButtonIndex.Value];
            button.GetComponentInChildren<Text>().text = data.Value.Name;
        }

        // Reset the current button index
        currentButtonIndex = null;
    }

    void InstantiateButton(ButtonData data, bool isNew = true)
    {
        Button createdButton = buttonsPanel.InstantiateUGUI(data.Filled ? optionFilledButtonPrefab : optionOutlineButtonPrefab);
        createdButton.GetComponentInChildren<Text>().text = data.Name;
        // The count is taken before the Add below, so it equals the new entry's index; with three
        // options stored, the new button's listener calls ModifyOption(3).
        int buttonIndex = buttonsData.Count;

        // If the button is new
        if (isNew)
        {
            createdButton.onClick.AddListener(() => ModifyOption(buttonIndex));
            buttons.Add(createdButton);
            buttonsData.Add(data);
        }
        // If the button is a new type and we want to replace it
        else if (currentButtonIndex != null)
        {
            // The new object takes the old one's list slot and sibling position, so the on-screen
            // order and the indices used by ModifyOption stay the same.
            Button buttonToReplace = buttons[currentButtonIndex.Value];
            int siblingIndex = buttonToReplace.transform.GetSiblingIndex();
            int replacedIndex = currentButtonIndex.Value;

            createdButton.onClick.AddListener(() => ModifyOption(replacedIndex));
            buttons[currentButtonIndex.Value] = createdButton;

            Destroy(buttonToReplace.gameObject);
            createdButton.transform.SetSiblingIndex(siblingIndex);
        }
    }

    public void ModifyOption(int buttonIndex)
    {
        // Indices outside the stored list are ignored.
        if (buttonIndex < buttonsData.Count)
        {
            currentButtonIndex = buttonIndex;
            ButtonData data = buttonsData[currentButtonIndex.Value];

            // Opens the popup pre-filled; its result comes back through CreateButtonObject with
            // currentButtonIndex still set, so it edits this option.
            VideoEditorOptionsPopupMenuPage.Show(editorDataHandler, data, CreateButtonObject);
        }
    }

    void LoadEvent()
    {
        List<float> pauses = new List<float>();
        // Pause offsets are stored relative to the event start, while the sliders work in absolute
        // times, so each offset is shifted: a start of 10 with an offset of 2.5 gives a marker at
        // 12.5.
        for (int i = 0; i < editorDataHandler.CurrentEvent.PauseOffsets.Count; i++)
        {
            pauses.Add(editorDataHandler.CurrentEvent.EventStart + editorDataHandler.CurrentEvent.PauseOffsets[i]);
        }

        // Setup sliders
        VideoEditorMenuPage.EventData data = new VideoEditorMenuPage.EventData(editorDataHandler.CurrentEvent.EventStart,
                                                                               editorDataHandler.CurrentEvent.EventEnd,
                                                                               0, 0,
                                                                               editorDataHandler.CurrentEvent.LoopStart,
                                                                               editorDataHandler.CurrentEvent.LoopStart + editorDataHandler.CurrentEvent.LoopDuration,
                                                                               pauses);

        // Setup buttons
        LoadButtons();

        // The loop end is passed as start plus duration, so a loop start of 4 with a duration of 3
        // gives 7. The two zeros fill the positions the pitch drawer page fills with its drawing
        // times.
        VideoEditorMenuPage.Instance.SetupSliders(config, data);
        VideoEditorMenuPage.Instance.SetCurrentEventText(EventOptionsText);
    }

    /// <summary>
    /// Decodes each stored option's action string by its prefix into an ActionData; a string with
    /// no known prefix becomes a default ActionData of type None. Each option then goes to
    /// CreateButtonObject, which appends it while currentButtonIndex is null.
    /// </summary>
    void LoadButtons()
    {
        List<VirtualHandOptions> options = editorDataHandler.CurrentEvent.Options;
        for (int i = 0; i < options.Count; i++)
        {
            string action = options[i].ButtonAction;

            ActionData actionData = new ActionData();
            if (action.StartsWith("[goto]:"))
            {
                actionData.Type = ActionType.Goto;
                // Splitting on ':' puts the text after the prefix at index 1, which becomes
                // ExtraData.
                string[] splitAction = action.Split(':');
                if (splitAction.Length > 0)
                {
                    actionData.ExtraData = splitAction[1];
                }
            }
            else if (action.StartsWith("[video]:"))
            {
                actionData.Type = ActionType.ShowVideo;
                string[] splitAction = action.Split(':');
                if (splitAction.Length > 0)
                {
                    actionData.ExtraData = splitAction[1];
                }
            }
            else if (action.StartsWith("[completion]:1"))
            {
                actionData.Type = ActionType.Completion;
            }
            else if (action.StartsWith("[continue]"))
            {
                actionData.Type = ActionType.Continue;
            }
            else
            {
                actionData = new ActionData();
            }

            ButtonData buttonData = new ButtonData(options[i].ButtonTitle, options[i].IsFilledButton, options[i].ButtonAction, actionData);
            CreateButtonObject(buttonData);
        }
    }

    public void OnSaveEventPressed()
    {
        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.EventData data = VideoEditorMenuPage.Instance.EventData;
            // Button data goes out in list order, which is the order in which the buttons were
            // added.
            editorDataHandler.SaveEventPauses(data.StartTime,
                                              data.EndTime,
                                              data.PauseTimes,
                                              data.LoopStart,
                                              data.LoopEnd,
                                              buttonsData.ToArray());


            // After saving, the discard path clears the current event, resets the sliders, closes
            // the page and fires the end callback.
            OnDiscardEventPressed();
        }
    }

    public void OnDiscardEventPressed()
    {
        editorDataHandler.CurrentEvent = null;
        if (VideoEditorMenuPage.Visible.Value)
        {
            VideoEditorMenuPage.Instance.SetupSliders(VideoEditorMenuPage.ConfigFlags.None, null);
        }

        Close();

        if (onEndCallback != null)
        {
            onEndCallback();
        }
    }

    public override void OnBackPressed()
    {
        // Back discards the event instead of running the base back behaviour.
        OnDiscardEventPressed();
    }
}
