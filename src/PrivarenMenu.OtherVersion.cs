using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// On Privaren web product, the main menu elements, like head and feet menus, are called pages in the same way as Privaren MenuPages.
/// A "page" is a menu element that appear and disappear in the menu view.
/// On Privaren client product though, both head and feet menus are composed by several separate elements/containers or menues
/// such as background, side bar menu, information text or privaren logo. 
/// </summary>
public class PrivarenMenu : MonoBehaviour
{
    //==========================================================================================
    // STATE
    //==========================================================================================

    /// <summary>
    /// Defines the current state of this menu.
    /// </summary>
    public enum PrivarenMenuState
    {
        Opening,
        Opened,
        Closing,
        Closed
    }

    //==========================================================================================
    // PUBLIC
    //==========================================================================================

    /// <summary>
    /// Menu id searched by the manager.
    /// </summary>
    public string menuId;

    /// <summary>
    /// Can this menu be reopened once it's closed?
    /// </summary>
    public bool destroyWhenClosed = false;

    /// <summary>
    /// If this flag is set to true, the menu will never be closed by the manager when there's other menus to open
    /// </summary>
    public bool mustStayOpened = false;

    /// <summary>
    /// Animation clips that will be played as the menu is opening. 
    /// </summary>
    public AnimationClip[] openAnimations;

    /// <summary>
    /// Animation clips that will be played as the menu is closing.
    /// </summary>
    public AnimationClip[] closeAnimations;

    /// <summary>
    /// Type of UI animation that is going to appear and disappear in our menu.
    /// The UITweener may take control over this GameObject's visible state.
    /// </summary>
    public UITweener tweener;

    /// <summary>
    /// If the menu contains other elements that need tweening, attach the other tween component here.
    /// The UITweener may take control over this GameObject's visible state.
    /// </summary>
    public UITweener secondaryTweener;
    
    /// <summary>
    /// Automatically add tweener in Start if forgotten? It can be useful for testing.
    /// </summary>
    public bool useDefaultIfNoTweener;

    // The state of this menu
    private PrivarenMenuState state = PrivarenMenuState.Closed;

    /// <summary>
    /// Taken from an Animation component on this object, if one exists. It stays null when there is
    /// none.
    /// </summary>
    private Animation animationReference;

    //==========================================================================================
    // PUBLIC FUNCTIONS
    //==========================================================================================

    public PrivarenMenuState State
    {
        get { return state; }
    }

    /// <summary>
    /// Gets this menu's canvas component or null if it is not available.
    /// </summary>
    public Canvas Canvas
    {
        // Looked up on every access, not cached.
        get { return GetComponent<Canvas>(); }
    }

    /// <summary>
    /// Menu should or could be closed when the back button is pressed.
    /// </summary>
    public Action OnBackButtonPressed {
        get; set;
    }

    public virtual IEnumerator Open() {
        state = PrivarenMenuState.Opening;

        // Activated first, because StartCoroutine below fails on an inactive object.
        gameObject.SetActive(true);

        // If Open runs before Start, this creates the default tweener now. If no tweener is set
        // and no default is used, the lookup repeats on every open.
        if( tweener == null )
        {
            IntializeAnimations();
        }
        
        // If there's something to open with tween, do so.
        if ( tweener != null ) {
            // Open plays tweeners forward and Close plays them in reverse, so one tweener serves
            // both directions.
            tweener.PlayForward();
        }

        // Play another one
        if ( secondaryTweener != null )
        {
            secondaryTweener.PlayForward();
        }
        
        // Run child-specific open animations
        RunAnimations( openAnimations );

        // Wait until all animations have finished
        yield return StartCoroutine( WaitUntilAllAnimationsFinished() );

        // Reaches Opened only after the clip animation and both tweeners have finished.
        state = PrivarenMenuState.Opened;
    }

    public IEnumerator WaitUntilAllAnimationsFinished() {

        // The waits run one after another. A finished UITweener disables itself, so enabled serves
        // as the "still playing" test; a tweener that never disables keeps this loop waiting.
        while( animationReference != null && animationReference.isPlaying )
        {
            yield return null;
        }

        while( tweener != null && tweener.enabled )
        {
            yield return null;
        }

        while ( secondaryTweener != null && secondaryTweener.enabled )
        {
            yield return null;
        }
    }

    /// <summary>
    /// Runs the animations.
    /// </summary>
    /// <returns>Did the animation succesfully start?</returns>
    /// <param name="animations">AnimationClip collection to run.</param>
    public bool RunAnimations( AnimationClip[] animations )
    {
        // Do nothing if there's no animation component
        if ( animationReference == null ) {
            // A false return tells Close that no clip animation started.
            return false;
        }

        // Or it's dereferenced
        if ( animations == null ) {
            return false;
        }

        // Or there just are not any animations to run
        if ( animations.Length == 0 ) {
            return false;
        }

        // Play all animations one by one
        for ( int i = 0; i < animations.Length; i++ ) {
            // Clips are played by name, so each one must already be added to the Animation
            // component.
            animationReference.Play( animations[ i ].name );
        }

        // Return true if animations were played successfully
        return true;

    }

    /// <summary>
    /// Closes the menu.
    /// </summary>
    public virtual IEnumerator Close() {
        state = PrivarenMenuState.Closing;

        // If there's a default animation, we close the object on update call.
        if ( tweener != null ) {
            // Close does not create the default tweener. A menu closed before Start or Open has no
            // fade.
            tweener.PlayReverse();
        }

        // Animate the second tweener if provided
        if ( secondaryTweener != null )
        {
            secondaryTweener.PlayReverse();
        }

        // As soon as possible, run all other animations
        bool animated = RunAnimations( closeAnimations );

        // No need to run the following lines if we already animate...
        if ( !animated ) {
            // Nothing happens for at least one frame
            yield return null;
        }

        // Wait until all animations have finished
        yield return StartCoroutine( WaitUntilAllAnimationsFinished() );

        // Closed is set before destroy or deactivation, so code waiting on State sees it first.
        state = PrivarenMenuState.Closed;

        // Try to save memory and remove this object
        if ( destroyWhenClosed ) {
            // A destroyed menu cannot be reopened. Otherwise the object is only deactivated.
            Destroy( this.gameObject );
        }
        else if ( this.gameObject != null ) {
            this.gameObject.SetActive( false );
        }
    }

    //==========================================================================================
    // UNITY EVENTS
    //==========================================================================================
    /// <summary>
    /// Unity start function.
    /// </summary>
    protected virtual void Start() {
        IntializeAnimations();
    }

    /// <summary>
    /// Inits our animation variables.
    /// </summary>
    private void IntializeAnimations()
    {
        animationReference = this.gameObject.GetComponent<Animation>();

        if ( tweener == null && useDefaultIfNoTweener )
        {
            // Default is a 0.2 s alpha fade from 0 to 1 with flat tangents at both ends. It is
            // added only once, since tweener is no longer null afterwards.
            TweenAlpha tweenAlpha = this.gameObject.AddComponent<TweenAlpha>();
            tweenAlpha.from = 0.0f;
            tweenAlpha.to = 1.0f;
            tweenAlpha.duration = 0.2f;

            tweenAlpha.animationCurve = new AnimationCurve( new Keyframe( 0.0f, 0.0f, 0.0f, 0.0f ), new Keyframe( 1.0f, 1.0f, 0.0f, 0.0f ) );

            tweener = tweenAlpha;
        }
    }

    /// <summary>
    /// Unity destroy function.
    /// </summary>
    protected virtual void OnDestroy() {
        PrivarenMenuManager manager = PrivarenMenuManager.Instance;

        if ( manager != null ) {
            // Skipped when no manager instance exists.
            manager.UnregisterMenu( this );
        }
    }
}
