/*
 * Drives a song-part button: its label, its lock state and a row of three star sprites cloned from
 * a template. SetStarCount shows stars at once. ShowStarsAnimated runs a coroutine that reveals
 * silver stars one by one with sounds, or plays a gold animation when the count reaches
 * MaxStarCount. Clicks raise OnSongPartClicked with PartIndex unless the part is locked. Star
 * sound clips are created on first use and disposed in OnDestroy.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Widget that shows song part and stars count
/// </summary>
public class SongPartWidget : MonoBehaviour
{
    /// <summary>
    /// Called when part button is clicked
    /// </summary>
    /// <param name="partIndex">Part index (from 0 to inf)</param>
    public delegate void OnSongPartClickedHandler<T>(T partIndex);
    public event OnSongPartClickedHandler<int> OnSongPartClicked;

    public UILabel partLabel;
    public UISprite starSprite;
    public UISprite lockSprite;
    public GameObject starsRoot;
    public float starWidth;
    public UISprite[] startBackground;
    public UISprite frameSprite;

    /// <summary>
    /// Part index (from 0 to inf)
    /// </summary>
    public int PartIndex { get; set; }

    UISprite[] starSprites;

    /// <summary>
    /// Stays null until the starSounds getter creates three clips, so OnDestroy disposes only clips
    /// that exist.
    /// </summary>
    NativeAudioClip[] _starSoundsStorage_;
    NativeAudioClip[] starSounds { get { CreateStarSounds(); return _starSoundsStorage_; } }

    /// <summary>
    /// Four or more turns all three sprites gold; counts 1 to 3 light that many silver stars.
    /// </summary>
    const float MaxStarCount = 4.0f;
    const float delayBetweenStarsAnimation = 0.24f;

    void Awake()
    {
        frameSprite.gameObject.SetActive(false);
        CreateStars();
    }

    void OnDestroy()
    {
        if(_starSoundsStorage_ != null)
        {
            foreach(var starSound in _starSoundsStorage_)
                starSound.Dispose();
            _starSoundsStorage_ = null;
        }
    }

    public void PlayAppearAnimation()
    {
        Animation anim = GetComponent<Animation>();
        anim.Play();
    }

    void CreateStars()
    {
        // The guard lets Awake, SetStarCount and ShowStarsAnimated all call this while cloning
        // only once.
        if (starSprites != null) return;

        // The template stays hidden and serves as the source; with starWidth 40 the clones sit at
        // x, x+40 and x+80 from its position.
        starSprite.gameObject.SetActive(false);
        Vector3 starPos = starSprite.transform.localPosition;

        starSprites = new UISprite[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject newStarSprite = (GameObject)GameObject.Instantiate(starSprite.gameObject);
            newStarSprite.transform.parent = starSprite.transform.parent;
            newStarSprite.transform.localScale = Vector3.one;
            newStarSprite.transform.localPosition = starPos;
            newStarSprite.SetActive(false);

            UISprite spr = newStarSprite.GetComponent<UISprite>();
            starSprites[i] = spr;

            starPos.x += starWidth;
        }
    }

    void CreateStarSounds()
    {
        if (_starSoundsStorage_ != null) return;

        var audioEngine = AudioEngine.Instance;
        _starSoundsStorage_ = new NativeAudioClip[3] {
            audioEngine.CreateSoundEffectClip(AudioEngineExtensions.SoundEffectType.Star),
            audioEngine.CreateSoundEffectClip(AudioEngineExtensions.SoundEffectType.Star),
            audioEngine.CreateSoundEffectClip(AudioEngineExtensions.SoundEffectType.Star),
        };
    }

    public void SetPartLabel(string topText)
    {
        partLabel.text = topText;
    }
    
    public void SetStarCount(int starCount)
    {
        CreateStars();
        // 5 gives three gold; 2 gives two silver and hides the third; 0 or less hides all.
        if (starCount >= MaxStarCount)
            //perfect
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
            for (; i < starCount; i++)
            {
                starSprites[i].spriteName = "StarSilver";
                starSprites[i].gameObject.SetActive(true);
            }
            for (; i < starSprites.Length; i++)
                starSprites[i].gameObject.SetActive(false);
        }
    }

    public void ShowStarsAnimated(int starCount)
    {
        // Unity cannot start coroutines on an inactive object, so the request is dropped while
        // hidden.
        if (gameObject.activeInHierarchy)
        {
            CreateStars();
            StartCoroutine(AnimateStars(starCount));
        }
    }

    public void SetFrameVisibility(bool visible)
    {
        frameSprite.gameObject.SetActive(visible);
    }

    IEnumerator AnimateStars(int fullStarCount)
    {
        if (gameObject.activeInHierarchy)
        {
            int animatedStarsCount = Mathf.Min(fullStarCount, starSprites.Length);
            for (int i = 0; i < starSprites.Length; i++)
            {
                starSprites[i].gameObject.SetActive(false);
                starSprites[i].spriteName = "StarSilver"; 
            }

            int starIndex = 0;
            // Gold path shows all stars, waits for the "StarGold" clip on starsRoot, plays one
            // bling and starts rotation, then ends without the hiding step below.
            if (fullStarCount >= MaxStarCount)
            {
                for (int i = 0; i < starSprites.Length; i++)
                {
                    starSprites[i].spriteName = "StarGold"; 
                    starSprites[i].gameObject.SetActive(true);
                }

                Animation anim = starsRoot.GetComponent<Animation>();
                anim.Play("StarGold");
                while (anim.isPlaying)
                    yield return new WaitForEndOfFrame();

                // Sounds are skipped while MiniGameMain.GameplayGame is set.
                if (!MiniGameMain.GameplayGame)
                {
                    PlayStarSound(starIndex * 0.05f);
                }

                for (int i = 0; i < starSprites.Length; i++)
                {
                    starSprites[i].spriteName = "StarGold";
                    starSprites[i].gameObject.SetActive(true);
                }

                PlayRotateStarsAnimation(starSprites);
                yield break;
            }
            else if (animatedStarsCount > 0)
            {
                // Each star appears with its own clip, then 0.24 s passes; three stars take about
                // 0.72 s plus the 0.1 s tail.
                for (; starIndex < animatedStarsCount; starIndex++)
                {
                    starSprites[starIndex].gameObject.SetActive(true);
                    Animation anim = starSprites[starIndex].GetComponent<Animation>();
                    anim.Play();

                    if (!MiniGameMain.GameplayGame)
                    {
                        starSounds[starIndex].Play(Main.SoundEffectVolume);
                    }
                    yield return new WaitForSeconds(delayBetweenStarsAnimation);
                }

                // wait for animation end
                yield return new WaitForSeconds(0.1f);
            }

            // Hides every sprite past the animated ones; for a count of 0 that is all three,
            // followed by a shake.
            for (; starIndex < starSprites.Length; starIndex++)
                starSprites[starIndex].gameObject.SetActive(false);

            if (fullStarCount == 0)
            {
                PlayShakeAnimation();
            }
        }
    }

    /// <summary>
    /// The only caller passes 0, giving 0.8 as the second argument.
    /// </summary>
    void PlayStarSound(float index)
    {
        FXManager.PlayOneShot(FXManager.eSoundType.OK_BLING, 0.8f + index * 0.05f, true);
    }

    void PlayShakeAnimation()
    {
        GetComponent<Animation>().Play("SongPartShake");
    }

    /// <summary>
    /// Locked hides the label and star backgrounds and shows the lock; SongPartClicked later reads
    /// that lock visibility.
    /// </summary>
    public void SetLocked(bool locked)
    {
        lockSprite.gameObject.SetActive(locked);
        if (locked)
        {
            partLabel.enabled = false;
            foreach (var sprite in startBackground)
                sprite.enabled = false;

        }
        else
        {
            partLabel.enabled = true;
            foreach (var sprite in startBackground)
                sprite.enabled = true;
        }
    }

    public void SongPartClicked()
    {
        // Lock state is read from the lock sprite being active; Main.DevelopmentMode ignores it.
        if (lockSprite.gameObject.activeInHierarchy && !Main.DevelopmentMode)
        {
            FXManager.PlayOneShot(FXManager.eSoundType.BUTTON_CLICK_NOT_AVAILABLE);

            var lockAnim = lockSprite.GetComponent<Animation>();
            // Not restarting a running "LockWiggle" keeps rapid clicks from resetting it.
            if (lockAnim != null && !lockAnim.IsPlaying("LockWiggle"))
            {
                lockAnim.Play("LockWiggle");
            }
        }
        else
        {
            FXManager.PlayOneShot(FXManager.eSoundType.BUTTON_CLICK);
            if (OnSongPartClicked != null)
            {
                // Raised only when the event has subscribers.
                OnSongPartClicked(PartIndex);
            }
        }
    }
    void PlayRotateStarsAnimation(UISprite[] starArray)
    {
        // Play star rotation animation
        for (int i = 0; i < starArray.Length; i++)
        {
            starArray[i].gameObject.GetComponent<Animation>().Play("StarRotate");
        }
    }
}
