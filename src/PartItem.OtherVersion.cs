/*
 * Base row view for one song part, where a null star count is the only sign that the part is
 * locked. Populate stores the item, index and stars and shows either the star view or the lock
 * image. A click on a locked row plays an unavailable sound and the lock animation unless
 * development mode is on. Otherwise it calls the subclass's Play, hiding the song end menu page
 * first when the engagement flag is off.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public abstract class PartItem<T> : MonoBehaviour
{
    public int? StarCount { get; protected set; }
    public T Item { get; private set; }
    public int PartIndex { get; private set; }
    
    public Text Label;
    public SongStarView StarView;
    public Image LockImage;
    public Animation LockAnimation;
    public Image Line;

    private bool locked;
    
    protected void Populate(T Item, int PartIndex, int? StarCount, bool animate, float animDelay)
    {
        this.Item = Item;
        this.PartIndex = PartIndex;
        this.StarCount = StarCount;
        locked = !StarCount.HasValue;
        StarView.gameObject.SetActive(!locked);
        LockImage.gameObject.SetActive(locked);
        Label.color = locked ? Colors.Grey6 : Colors.White;
        // Stars are set only for unlocked rows, so the hidden star view keeps whatever it showed
        // before.
        if (StarCount.HasValue) {
            StarView.SetStars(StarCount.Value, animate, animDelay);
        }
    }
    
    public void OnClicked()
    {
        if (locked && !PrivarenSettings.DevelopmentMode) {
            MenuSounds.Play(MenuSounds.baeQcUf.BUTTON_CLICK_NOT_AVAILABLE, 1f, false);
            LockAnimation.Play();
            return;
        }
        if (!VariableDeclarations.Engagement.SongOverviewAndEndMenu) {
            SongEndMenuPage.Hide();
        }
        Play();
    }

    protected abstract void Play();
}
