/*
 * Draws and judges one link between two puzzle nodes. Initialize, Reset and Prepare set the line's
 * fill and both visual states, while UpdateConnectionPosition stretches and rotates the line image
 * between the nodes and centers the condition marker. EvaluateCondition compares the notes held by
 * source and target slots according to ConnectionData.Type, marks the target slot and sets the
 * condition state. The ConnectionState and ConditionState setters drive the color changes, so
 * assigning them is how visuals update.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class EarPuzzleConnection : EarPuzzleComponent
{
    public EarPuzzleNode SourceNode;
    public EarPuzzleNode TargetNode;
    public Image ConnectionLine;
    public Image ConnectionLineProgress;
    public GameObject ConnectionCondition;
    public float LineWidth;

    public EarPuzzleConnectionData ConnectionData { get; set; }

    private ConnectionStateType		connectionState;
    private ConditionStateType		conditionState;

    [Space( 10.0f ), Header( "Condition Colors" )]
    public Color	ConditionSuccessColor;
    public Color	ConditionSuccessShadowColor;

    public Color	ConditionFailureColor;
    public Color	ConditionFailureShadowColor;

    public Color	ConditionIdleColor;
    public Color	ConditionIdleShadowColor;
    [Space( 10.0f ), Header( "Connection Colors" )]
    public Color	ConnectionPlayingColor;
    public Color	ConnectionIdleColor;

    private const int		NumberOfErrorBlinks = 4;
    private const float		TimeBetweenBlinks = 0.15f;

    [Space( 10.0f )]
    public GameObject 	GreaterThanIndicator;
    public GameObject	MinorThanIndicator;
    public GameObject	EqualThanIndicator;

    public Image		ConditionBackground;
    public Image		ConditionShadowBackground;


    /// <summary>
    /// Setting this recolors the progress line; Idle and Playing are the only cases.
    /// </summary>
    private ConnectionStateType ConnectionState
    {
        get { return connectionState; }
        set
        {
            connectionState = value;

            switch (connectionState)
            {
                case ConnectionStateType.Idle:
                    ConnectionLineProgress.color = ConnectionIdleColor;
                    break;
                case ConnectionStateType.Playing:
                    ConnectionLineProgress.color = ConnectionPlayingColor;
                    break;
            }
        }
    }

    private ConditionStateType ConditionState
    {
        get { return conditionState; }
        set
        {
            conditionState = value;

            // Stopping coroutines cancels a blink still running from an earlier Failure, so it
            // cannot overwrite the new colors; it also stops any other coroutine on this
            // component.
            StopAllCoroutines();

            switch (conditionState)
            {
                case ConditionStateType.Idle:
                    ConditionBackground.color = ConditionIdleColor;
                    ConditionShadowBackground.color = ConditionIdleShadowColor;
                    break;
                case ConditionStateType.Success:
                    ConditionBackground.color = ConditionSuccessColor;
                    ConditionShadowBackground.color = ConditionSuccessShadowColor;
                    break;
                case ConditionStateType.Failure:
                    // A failure shows the progress line half filled and then blinks the marker
                    // instead of setting colors directly.
                    UpdateConnectionLineProgress(0.5f);
                    StartCoroutine(FailureConditionAnimation());
                    break;
            }
        }
    }

    public RectTransform ConnectionRectTransform
    {
        get
        {
            return ConnectionLine.GetComponent<RectTransform>();
        }
    }

    public override void Initialize(EarPuzzleLevel puzzleLevel)
    {
        base.Initialize(puzzleLevel);

        // Line placement is deferred through CoroutineRunner with a delay argument of 1, while the
        // fill and states below are applied at once.
        CoroutineRunner.Instance.SafelyStartDelayedCoroutine(1, UpdateConnectionPosition);

        UpdateConnectionLineProgress(0.0f);

        ConnectionState = ConnectionStateType.Idle;
        ConditionState = ConditionStateType.Idle;

        SetupConditionIndicator();
    }


    private void SetupConditionIndicator()
    {
        // The marker is hidden for Unconditional links, and at most one comparison indicator is
        // shown.
        ConnectionCondition.SetActive(ConnectionData.Type != EarPuzzleConnectionType.Unconditional);
        GreaterThanIndicator.SetActive(ConnectionData.Type == EarPuzzleConnectionType.GreaterThan);
        MinorThanIndicator.SetActive(ConnectionData.Type == EarPuzzleConnectionType.MinorThan);
        EqualThanIndicator.SetActive(ConnectionData.Type == EarPuzzleConnectionType.Equal);
    }


    public void UpdateConnectionPosition()
    {
        // Holds the inverse of the canvas scale, e.g. a scale of 0.5 becomes 2, so world positions
        // can be turned into canvas units.
        Vector3 canvasScaleMiConsiderar = MenuPage<EarPuzzleMenuPage>.Instance.GetComponent<RectTransform>().localScale;
        canvasScaleMiConsiderar.x = 1 / canvasScaleMiConsiderar.x;
        canvasScaleMiConsiderar.y = 1 / canvasScaleMiConsiderar.y;

        Vector3 sourcePosition = SourceNode.GetComponent<RectTransform>().position;
        Vector3 targetPosition = TargetNode.GetComponent<RectTransform>().position;

        var diff = targetPosition - sourcePosition;


        RectTransform conditionTransform = ConnectionCondition.GetComponent<RectTransform>();
        // The marker sits at the world-space midpoint, computed before any rescaling.
        conditionTransform.position = diff / 2 + sourcePosition;




        sourcePosition.Scale(canvasScaleMiConsiderar);
        targetPosition.Scale(canvasScaleMiConsiderar);

        // Distance in canvas units becomes the line width, so the image spans the nodes whatever
        // the canvas scale.
        float distance = Vector3.Distance(sourcePosition, targetPosition);

        ConnectionRectTransform.sizeDelta = new Vector2(distance, LineWidth);
        // A left-center pivot anchors the line at the source node so it extends toward the target.
        ConnectionRectTransform.pivot = new Vector2(0.0f, 0.5f);

        ConnectionRectTransform.position = SourceNode.GetComponent<RectTransform>().position;

        // The angle comes from the unscaled difference, e.g. a target straight above the source
        // gives 90 degrees.
        float angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
        ConnectionRectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
    }

    public void UpdateConnectionLineProgress(float progress)
    {
        ConnectionLineProgress.fillAmount = progress;
    }

    /// <summary>
    /// Notes are read only from nodes that are slots; a non-slot source leaves sourceNote null, so
    /// every pitch comparison fails for it.
    /// </summary>
    public bool EvaluateCondition()
    {
        bool isSuccessful = false;
        bool isTargetSlot = false;
        
        EarPuzzleNote sourceNote = null;
        EarPuzzleNote targetNote = null;

        EarPuzzleSlot sourceSlot = SourceNode as EarPuzzleSlot;
        if (sourceSlot != null)
        {
            sourceNote = sourceSlot.ActiveNote;
        }

        EarPuzzleSlot targetSlot = TargetNode as EarPuzzleSlot;
        if (targetSlot != null)
        {
            targetNote = targetSlot.ActiveNote;

            isTargetSlot = targetNote != null;
        }
        else
        {
            isSuccessful = false;
        }

        switch( ConnectionData.Type )
        {
            case EarPuzzleConnectionType.Unconditional:
                // Unconditional succeeds when the target is a non-slot node or a slot holding a
                // note.
                isSuccessful = TargetNode != null && ( ( targetSlot != null && isTargetSlot ) || ( targetSlot == null ) );
                break;

            case EarPuzzleConnectionType.MinorThan:
                if (sourceNote != null && targetNote != null)
                {
                    // Succeeds only when the target pitch is higher, e.g. source 60 and target 64;
                    // equal pitches fail.
                    isSuccessful = targetNote.Pitch > sourceNote.Pitch;
                }
                break;

            case EarPuzzleConnectionType.GreaterThan:
                if (sourceNote != null && targetNote != null)
                {
                    // Succeeds only when the target pitch is lower than the source pitch.
                    isSuccessful = targetNote.Pitch < sourceNote.Pitch;
                }
                break;

            case EarPuzzleConnectionType.Equal:
                if (sourceNote != null && targetNote != null)
                {
                    isSuccessful = targetNote.Pitch == sourceNote.Pitch;
                }
                break;
        }
        
        // Only slot targets receive the outcome; a false result marks the slot Error even when it
        // holds no note.
        if (targetSlot != null)
            targetSlot.SlotState = isSuccessful ? EarPuzzleSlot.SlotStatus.Success : EarPuzzleSlot.SlotStatus.Error;

        if (isSuccessful)
            ConditionState = ConditionStateType.Success;
        else
            ConditionState = isTargetSlot ? ConditionStateType.Failure : ConditionStateType.Idle;

        return isSuccessful;
    }

    /// <summary>
    /// Each pass waits 0.15 s and toggles between idle and failure colors, counting a blink on each
    /// idle step; seven passes run, four idle and three failure, about 1.05 s, before the final
    /// failure colors stay.
    /// </summary>
    private IEnumerator FailureConditionAnimation()
    {
        bool colorSwitch = false;
        int blinkCount = 0;

        while (blinkCount < NumberOfErrorBlinks)
        {
            yield return new WaitForSeconds(TimeBetweenBlinks);

            ConditionBackground.color = colorSwitch ? ConditionFailureColor : ConditionIdleColor;
            ConditionShadowBackground.color = colorSwitch ? ConditionFailureShadowColor : ConditionIdleShadowColor;

            colorSwitch = !colorSwitch;
            if (colorSwitch)
                blinkCount++;
        }

        ConditionBackground.color = ConditionFailureColor;
        ConditionShadowBackground.color = ConditionFailureShadowColor;
    }

    public override void Activate()
    {
        // Marks the link as carrying playback while clearing any earlier condition result.
        ConnectionState = ConnectionStateType.Playing;
        ConditionState = ConditionStateType.Idle;
    }

    public override void Reset()
    {
        // Unlike Prepare, Reset also recomputes the line geometry from the current node positions.
        UpdateConnectionPosition();
        UpdateConnectionLineProgress(0.0f);

        ConnectionState = ConnectionStateType.Idle;
        ConditionState = ConditionStateType.Idle;
    }

    public override void Prepare()
    {
        UpdateConnectionLineProgress(0.0f);

        ConnectionState = ConnectionStateType.Idle;
        ConditionState = ConditionStateType.Idle;
    }


    private enum ConnectionStateType { Idle, Playing };
    private enum ConditionStateType { Idle, Success, Failure };
}
