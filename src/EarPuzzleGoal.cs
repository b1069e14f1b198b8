/*
 * Puzzle goal node that switches its star and background between active and inactive color sets
 * and reports to the level when it is reached.
 */
using UnityEngine;
using UnityEngine.UI;


public class EarPuzzleGoal : EarPuzzleNode
{
    public Image    StarImage;

    public Image    BackgroundImage;
    public Image    BackgroundShadowImage;
    public Outline  BackgroundOutline;

    public Color    StarColorInactive;

    public Color    BackgroundColorInactive;
    public Color    BackgroundShadowColorInactive;
    public Color    BackgroundOutlineInactive;

    public Color    StarColorActive;

    public Color    BackgroundColorActive;
    public Color    BackgroundShadowColorActive;
    public Color    BackgroundOutlineActive;

    public override void Activate()
    {
        base.Activate();

        setColors( true );
        // The level receives the goal's world position and its active star color.
        puzzleLevel.GoalReached( RectTransform.position, StarColorActive );
    }

    public override void Reset()
    {
        base.Reset();

        var state = puzzleLevel.GameFSM.ActiveState;
        // Colors stay active after a reset only while the level's state machine is in its Complete
        // state; any other state shows the inactive colors.
        setColors( state == EarPuzzleLevel.GameState.Complete && state != null );
    }


    private void setColors( bool set )
    {
        StarImage.color             = set ? StarColorActive : StarColorInactive;
        
        BackgroundImage.color       = set ? BackgroundColorActive : BackgroundColorInactive;
        BackgroundOutline.effectColor = set ? BackgroundOutlineActive : BackgroundOutlineInactive;
        BackgroundShadowImage.color = set ? BackgroundShadowColorActive : BackgroundShadowColorInactive;
    }
}
