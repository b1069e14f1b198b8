/*
 * Draws a fill bar with star markers placed at each star's note threshold, and lights each star
 * once the found notes reach it. The last entry in the threshold list counts as a full bar.
 * AddNoteFound updates the stars immediately and then animates the fill toward its new width.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FindNoteProgress : FindNoteComponent
{
	private const float WaitTimeBeforeStarAnimation = 0.3f;
	private const float UnreachedStarAlpha = 0.65f;
	
	private const float FillStep = 0.75f;
	
	// ------------------------
	
	public UnityEngine.UI.Image[] Stars;
	public RectTransform BGBar;
	public RectTransform FillBar;
	public CanvasGroup Container;
	public Sprite FullStar;
	public Sprite EmptyStar;
	
	// -------------------------
	
	private List<int> notesNeededPerStar;
	private int notesFound;
	private int totalNotes;
	private bool starsEnabled;
	
	public void Initialize( FindNoteLevel _level, List<int> notesNeeded )
	{
		base.Initialize(_level);
		
		this.notesFound = 0;
		this.Container.alpha = 0.0f;
		this.starsEnabled = true;
		
		this.notesNeededPerStar = notesNeeded;
		// Example: thresholds {5, 10, 15} give totalNotes 15, so the stars sit at one third, two
		// thirds and the full width of the bar.
		this.totalNotes = notesNeeded[ notesNeeded.Count - 1 ];
		
		this.SetStarPositions();
		this.UpdateStarsState();
	}
	
	void SetStarPositions()
	{
		if ( !this.starsEnabled ) { return; }
		
		float barWidth = this.BGBar.rect.width;
		
		// Found notes are capped at totalNotes so the fill never grows past the background bar.
		this.FillBar.sizeDelta = new Vector2( barWidth * Mathf.Min( this.notesFound, this.totalNotes ) / this.totalNotes, this.BGBar.rect.height );
		
		for ( int i = 0; i < this.Stars.Length; i++ )
		{
			RectTransform starTransform = this.Stars[i].GetComponent<RectTransform>();
			Vector3 position = starTransform.localPosition;
			// With a bar 300 units wide and thresholds {5, 10, 15}, the stars sit at x 100, 200
			// and 300. Each star reads the threshold at its own index.
			position.x = barWidth * this.notesNeededPerStar[i] / this.totalNotes;
			starTransform.localPosition = position;
		}
	}
	
	void UpdateStarsState()
	{
		if ( !this.starsEnabled ) { return; }
		
		for ( int i = 0; i < this.Stars.Length; i++ )
		{
			UnityEngine.UI.Image star = this.Stars[i];
			Color color = this.Stars[i].color;
			int starNoteCount = this.notesNeededPerStar[i];
			// Stars already reached are fully opaque; the rest use UnreachedStarAlpha.
			color.a = notesFound >= starNoteCount ? 1.0f : FindNoteProgress.UnreachedStarAlpha;
			star.color = color;
			
			// Only a star whose threshold was met exactly now plays the delayed sprite swap, sound
			// and animation. Every other star gets its sprite at once, so each star's effect plays
			// a single time.
			if ( starNoteCount == notesFound )
			{
				CoroutineExtensions.SafelyStartDelayedCoroutine( this, FindNoteProgress.WaitTimeBeforeStarAnimation, ()=>
				{
					star.sprite = this.FullStar;
					
					AudioEngine.Instance.LoadSoundClip(SoundClips.ClipId.Star).Play(1f, false, false);
					star.GetComponent<Animation>().Play();
				} );
			}
			else
			{
				star.sprite = notesFound >= starNoteCount  ? this.FullStar : this.EmptyStar;
			}
		}
	}
	
	public override void Reset()
	{
		this.SetStarPositions();
		this.UpdateStarsState();
	}
	
	public void AddNoteFound()
	{
		this.notesFound++;
		
		this.UpdateStarsState();
		
		// An older fill routine is stopped first so that two routines never grow the bar together.
		if ( this.fillRoutine != null )
		{
			this.StopCoroutine( this.fillRoutine );
		}
		
		this.fillRoutine = this.FillBarRoutine();
		this.StartCoroutine( this.fillRoutine );
	}
	
	public void Show(bool show)
	{
		this.Container.alpha = show ? 1 : 0;
	}
	
	private IEnumerator fillRoutine;
	
	private IEnumerator FillBarRoutine()
	{
		float barWidth = this.BGBar.rect.width;
		float currentWidth = barWidth * Mathf.Min( this.notesFound, this.totalNotes ) / this.totalNotes;
		float fillWidth = this.FillBar.rect.width;
		
		// Grows the width by FillStep each frame, then snaps to the exact target, which also trims
		// any overshoot from the last step.
		while ( fillWidth < currentWidth )
		{
			fillWidth += FindNoteProgress.FillStep;
			this.FillBar.sizeDelta = new Vector2( fillWidth, this.BGBar.rect.height );
			
			yield return null;
		}
		
		this.FillBar.sizeDelta = new Vector2(currentWidth, this.BGBar.rect.height);
		
		this.fillRoutine = null;
	}
}
