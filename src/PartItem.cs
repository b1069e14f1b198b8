/*
 * A base view for one row of a part list. Populate stores the item and part index and shows either
 * a star rating or a lock icon, with a grey label for a locked row. Clicking a locked row only
 * plays the unavailable sound and the lock animation, unless development mode is on. Otherwise the
 * click hides the outcome screen and calls the subclass's Play.
 */
using Evaluation;
using Newtonsoft.Json;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public abstract class PartItem<T> : MonoBehaviour
{
    public Text Label;
    public SongStarView StarView;
    public Image LockImage;
    public Animation LockAnimation;
    public Image Line;

    private bool locked;

    public T Item { get; private set; }
    public int PartID { get; private set; }
    /// <summary>The stars shown, or null for a locked part.</summary>
    public int? StarCount { get; private set; }

    protected void Populate(T item, int partId, int? stars, bool animate, float delay)
    {
        Item = item;
        PartID = partId;
        StarCount = stars;
        // A null star count is the only thing that marks the row as locked.
        locked = !stars.HasValue;

        StarView.gameObject.SetActive(!locked);
        LockImage.gameObject.SetActive(locked);
        Label.color = locked ? Colors.Grey6 : Colors.White;

        if (stars.HasValue)
            StarView.SetStars(stars.Value, animate, delay);
    }

    public void OnClicked()
    {
        if (locked && !PrivarenSettings.DevelopmentMode)
        {
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 1f, false);
            
            LockAnimation.Play();
            return;
        }
        
        // The outcome screen is hidden before Play runs, so the part starts with that screen
        // closed.
        EndScreenManagerSwitcher.HideOutcome();
        Play();
    }

    protected abstract void Play();
}
