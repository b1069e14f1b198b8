/*
 * Shows one song part as a label with up to three stars, a lock and a frame, and handles clicks on
 * it. Three star sprites are cloned in a row from a hidden template. They are either set directly
 * by SetStarCount or revealed by the AnimateStars coroutine, which plays per-star animations and
 * sounds and sets hasAnimatedStars when done. Star clips load lazily and are disposed on destroy.
 * A click on a locked part plays a refusal sound unless development mode is on.
 */
using UnityEngine;
using System.Collections;

public class SongPartWidget : MonoBehaviour
{
    /// <summary>
    /// A count at or above this turns all three stars gold; lower counts show that many silver
    /// stars.
    /// </summary>
    private const float MaxStarCount = 4;

    public UILabel partLabel;
    public UISprite starSprite;
    public UISprite lockSprite;
    public GameObject starsRoot;
    public float starWidth;
    public UISprite[] startBackground;
    public UISprite frameSprite;

    private UISprite[] starSprites;

    /// <summary>
    /// Holds one clip per star; read it through starSounds, which loads the clips on first access.
    /// </summary>
    private NativeAudioClip[] _starSoundsStorage_;

    private const float delayBetweenStarsAnimation = .24f;

    public delegate void PartClickedHandler<T>(T partIndex);

    public int PartIndex { get; set; }
    public bool hasAppeard { get; private set; }
    public bool hasAnimatedStars { get; private set; }

    public event PartClickedHandler<int> OnSongPartClicked;

    private NativeAudioClip[] starSounds
    {
        get { CreateStarSounds(); return _starSoundsStorage_; }
    }

    void Awake()
    {        
        hasAnimatedStars = false;
        hasAppeard = false;
        frameSprite.gameObject.SetActive(false);

        CreateStars();
    }

    void OnDestroy()
    {
        if (_starSoundsStorage_ != null)
        {
            var _starSounds = _starSoundsStorage_;
            _starSoundsStorage_ = null;

            foreach (var sound in _starSounds)
            {
                sound.Dispose();
            }
        }
    }

    public void PlayAppearAnimation()
    {
        var anim = GetComponent<Animation>();
        anim.Play();
        hasAppeard = false;

        // Sometimes the animation doesn't finish when changing scene quickly, so let's always show the widget.
        if (!gameObject.activeInHierarchy)
        {
            hasAppeard = true;
        }
    }

    void OnAppearAnimationFinished()
    {
        hasAppeard = true;
    }

    void CreateStars()
    {
        // Runs only once; later calls from SetStarCount or ShowStarsAnimated return here.
        if (starSprites != null)
        {
            return;
        }

        starSprite.gameObject.SetActive(false);

        Vector3 starPos = starSprite.transform.localPosition;

        starSprites = new UISprite[3];

        for (int i = 0; i < 3; i++)
        {
            var go = GameObject.Instantiate(starSprite.gameObject) as GameObject;
            go.transform.parent = starSprite.transform.parent;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = starPos;
            go.SetActive(false);

            var sprite = go.GetComponent<UISprite>();
            starSprites[i] = sprite;

            // Each clone sits one starWidth to the right of the previous one: a template x of 0
            // and a starWidth of 40 give 0, 40 and 80.
            starPos.x += starWidth;
        }
    }

    void CreateStarSounds()
    {
        if (_starSoundsStorage_ != null)
        {
            return;
        }

        var a = AudioEngine.Instance;
        // Three separate clips of the same sound, one per star index, so each star plays its own
        // clip.
        _starSoundsStorage_ = new[] { a.LoadSoundClip(SoundClips.ClipId.Star), a.LoadSoundClip(SoundClips.ClipId.Star), a.LoadSoundClip(SoundClips.ClipId.Star) };
    }

    public void SetPartLabel(string label)
    {
        partLabel.text = label;
    }

    public void SetStarCount(int count)
    {
        CreateStars();

        // Example: a count of 2 shows stars 0 and 1 in silver and hides star 2; 3 shows all in
        // silver; 4 or more shows all in gold; 0 or less hides all.
        if (count >= MaxStarCount)
        {
            for (int i = 0; i < starSprites.Length; i++)
            {
                starSprites[i].spriteName = "StarGold";
                starSprites[i].gameObject.SetActive(true);
            }
        }
        else
        {
            int i = 0;
            for (; i < count; i++)
            {
                starSprites[i].spriteName = "StarSilver";
                starSprites[i].gameObject.SetActive(true);
            }

            for (; i < starSprites.Length; i++)
            {
                starSprites[i].gameObject.SetActive(false);
            }
        }
    }

    public void ShowStarsAnimated(int count)
    {
        // A coroutine cannot start on an inactive object, so an inactive widget skips the
        // animation and hasAnimatedStars keeps its previous value.
        if (gameObject.activeInHierarchy)
        {
            CreateStars();
            StartCoroutine(AnimateStars(count));
        }
    }

    public void SetFrameVisibility(bool visible)
    {
        frameSprite.gameObject.SetActive(visible);
    }

    IEnumerator AnimateStars(int count)
    {
        if (!gameObject.activeInHierarchy)
        {
            this.hasAnimatedStars = true;
            yield break;
        }

        int fullCount = Mathf.Min(count, starSprites.Length);

        // Disable sprites, they will be enabled when animation starts.
        {
            // Every star is hidden and reset to silver first, so earlier state from SetStarCount
            // does not show before its turn.
            for (int i = 0; i < starSprites.Length; i++)
            {
                starSprites[i].gameObject.SetActive(false);
                starSprites[i].spriteName = "StarSilver";
            }
        }

        int starNo = 0;
        this.hasAnimatedStars = false;

        if (count >= MaxStarCount)
        {
            for (int i = 0; i < starSprites.Length; i++)
            {
                starSprites[i].spriteName = "StarGold";
                starSprites[i].gameObject.SetActive(true);
            }

            // The root's "StarGold" clip is polled once per frame until it stops, and only then do
            // the sound and rotation start.
            var starsAnim = starsRoot.GetComponent<Animation>();
            starsAnim.Play("StarGold");

            while (starsAnim.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }

            if (!MiniGameMain.GameplayGame)
            {
                // starNo is still 0 here, so PlayStarSound passes 0.8 to MenuSounds.
                PlayStarSound(starNo * 0.05f);
            }

            for (int i = 0; i < starSprites.Length; i++)
            {
                starSprites[i].spriteName = "StarGold";
                starSprites[i].gameObject.SetActive(true);
            }
            PlayRotateStarsAnimation(starSprites);
        }
        else
        {
            if (fullCount > 0)
            {
                for (; starNo < starSprites.Length; starNo++)
                {
                    // Example with a count of 2: star 0 appears at 0 s, star 1 at 0.24 s, and the
                    // empty third slot waits 0.1 s, so hasAnimatedStars is set about 0.58 s after
                    // the start.
                    if (starNo < fullCount)
                    {
                        starSprites[starNo].gameObject.SetActive(true);
                        var anim = starSprites[starNo].GetComponent<Animation>();
                        anim.Play();

                        if (!MiniGameMain.GameplayGame)
                        {
                            starSounds[starNo].Play(1.0f);
                        }
                        yield return new WaitForSeconds(delayBetweenStarsAnimation);
                    }
                    else
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }
            else
            {
                // A count of 0 or less shows no stars and shakes the widget instead.
                PlayShakeAnimation();
            }
        }

        // This is set after the last wait in every branch; the gold branch starts its rotation but
        // does not wait for it.
        this.hasAnimatedStars = true;
    }

    void PlayStarSound(float time)
    {
        // The second argument grows by 0.05 per unit of time; the only caller passes 0, which
        // gives 0.8.
        MenuSounds.Play(MenuSounds.Sound.OK_BLING, 0.8f + time * 0.05f, true);
    }

    void PlayShakeAnimation()
    {
        var anim = GetComponent<Animation>();
        anim.Play("SongPartShake");
    }

    public void SetLocked(bool locked)
    {
        lockSprite.gameObject.SetActive(locked);

        // Locking hides the label and the star backgrounds; unlocking shows them again.
        if (locked)
        {
            partLabel.enabled = false;

            foreach (UISprite sprite in startBackground)
            {
                sprite.enabled = false;
            }
        }
        else
        {
            partLabel.enabled = true;

            foreach (UISprite sprite in startBackground)
            {
                sprite.enabled = true;
            }
        }
    }

    public void SongPartClicked()
    {
        // The lock blocks clicks only while it is visible in the hierarchy and development mode is
        // off.
        if (lockSprite.gameObject.activeInHierarchy && !PrivarenSettings.DevelopmentMode)
        {
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK_NOT_AVAILABLE, 1.0f);

            var anim = lockSprite.GetComponent<Animation>();
            // A wiggle that is already playing is left to finish instead of restarting.
            if (anim != null && !anim.IsPlaying("LockWiggle"))
            {
                anim.Play("LockWiggle");
            }
        }
        else
        {
            MenuSounds.Play(MenuSounds.Sound.BUTTON_CLICK, 1.0f);

            if (OnSongPartClicked != null)
                OnSongPartClicked(PartIndex);
        }
    }

    void PlayRotateStarsAnimation(UISprite[] stars)
    {
        for (int i = 0; i < stars.Length; i++)
        {
            var animation = stars[i].gameObject.GetComponent<Animation>();
            animation.Play("StarRotate");
        }
    }
}
