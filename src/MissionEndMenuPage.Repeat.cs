/*
 * The page shown when a mission ends, listing what the mission taught. Show opens it only when the
 * mission has learnings; otherwise it calls the callback at once. Populate rebuilds the item list,
 * queues each item's animation, plays a voiceover and starts a looping success sound. Close runs
 * the stored callback before closing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Privaren.Mission;

public class MissionEndMenuPage : SimpleMenuPage<MissionEndMenuPage>
{
    public Text heading;
    public LayoutGroup itemContainer;
    public MissionEndMenuPageItem itemPrefab;
    public AnimationSequence animationSequence;

    private NativeAudioClip loop;

    private Action callback;

    void OnDisable()
    {
        // The looping sound loaded in Populate is disposed when the page is disabled.
        NativeHelpers.SafeDispose(ref loop);
    }

    public static void Show(DBWBAAA mission, Action callback)
    {
        if (mission.Learnings.Count > 0)
        {
            MissionEndMenuPage.Show();
            MissionEndMenuPage.Instance.Populate(mission);
            // The callback is stored after Populate and is run later from Close.
            MissionEndMenuPage.Instance.callback = callback;
        }
        else if (callback != null)
        {
            callback();
        }
    }

    void Populate(DBWBAAA mission)
    {
        heading.text = mission.Title.ToUpper() + " COMPLETED";

        foreach (Transform child in itemContainer.transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        // The sequence is cleared so that animations from items of an earlier showing are not
        // replayed.
        animationSequence.animations.Clear();
        foreach (var item in mission.Learnings)
        {
            var itemInstance = itemContainer.InstantiateAndPrepare(itemPrefab);
            itemInstance.label.text = item;
            var anim = itemInstance.GetComponentInChildren<Animation>();
            if (anim != null)
            {
                animationSequence.animations.Add(anim);
            }
        }
        if (animationSequence.animations.Count > 0)
        {
            animationSequence.Initialize();
            animationSequence.PlayAnimationSequence();
        }

        RJAPdPf.Play(VoiceoverType.MissionPassed, null);

        loop = SoundClips.LoadSoundClip(AudioEngine.Instance, SoundClips.ClipId.SES_SuccessLoop);
        loop.Play(1f, true, false);
    }

    protected override void Close()
    {
        if (callback != null)
        {
            callback();
        }
        base.Close();
    }
}
