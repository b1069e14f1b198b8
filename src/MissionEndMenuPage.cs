/*
 * End-of-mission summary page. Show opens it only when the mission has learnings, and lists each
 * learning in its own item. It plays the items' animations in sequence, with a voiceover and a
 * looping success sound. The stored callback runs when the page closes, or at once when there is
 * nothing to show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MissionEndMenuPage : SimpleMenuPage<MissionEndMenuPage>
{
    public Text heading;
    public LayoutGroup itemContainer;
    public MissionEndMenuPageItem itemPrefab;
    public AnimationSequence animationSequence;

    NativeAudioClip loop;
    Action callback;

    void OnDisable()
    {
        // The looping success sound started in Populate is released here whenever the page is
        // disabled.
        NativeHelpers.SafeDispose(ref loop);
    }

    #region Public methods
    public static void Show(Mission mission, Action callback)
    {
        if (mission.Learnings.Count > 0)
        {
            Show();
            Instance.Populate(mission);
            // Stored after Populate; Close invokes it.
            Instance.callback = callback;
        }
        else
        {
            if (callback != null)
            {
                callback();
            }
        }
    }
    #endregion Public methods

    #region Utility methods
    void Populate(Mission mission)
    {
        heading.text = mission.Title.ToUpper() + " COMPLETED";

        // Items from an earlier showing are destroyed before new ones are added, and the animation
        // list is cleared to match.
        foreach (Transform t in itemContainer.transform)
        {
            Destroy(t.gameObject);
        }

        animationSequence.animations.Clear();

        foreach(string learning in mission.Learnings)
        {
            var item = InstantiateExtensions.InstantiateAndPrepare(itemContainer, itemPrefab, false);
            item.TextLabel.text = learning;

            var animation = item.GetComponentInChildren<Animation>();
            // Items without an Animation child are still listed but left out of the sequence.
            if (animation != null)
            {
                animationSequence.animations.Add(animation);
            }
        }

        if (animationSequence.animations.Count > 0)
        {
            animationSequence.Initialize();
            animationSequence.PlayAnimationSequence();
        }

        VoiceOverPlayer.Play(VoiceoverType.MissionPassed);
        loop = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.SES_SuccessLoop);
        loop.Play(PrivarenSettings.SoundEffectVolume, loop: true);
    }

    protected override void Close()
    {
        if (callback != null)
        {
            callback();
        }

        base.Close();
    }
    #endregion Utility methods
}
