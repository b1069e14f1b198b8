/*
 * Annotations are floating text boxes tied to a target, optionally grouped under a string tag.
 * Static tables shared by all instances map each registered tag to its member list and its
 * AnnotationGroupProperties flags. RegisterGroup must run before an annotation names a tag;
 * otherwise TagWithGroup logs an error and adds it to no group. Options choose the trigger:
 * ShowOnStart shows the box on the target's next Update, and Sticky wires click toggling on mobile
 * or hover on standalone.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;







public sealed class YUIAnnotation : YUIFloatingBox<YUIAnnotationView>
{
    private string text;


    private string annotationTag;


    private TooltipOptions options;


    public YUIAnnotation(string text, YUIFloatingBoxAnchor newAnchor, TooltipOptions newOptions, string groupTag = null) : base(newAnchor)
    {
        this.text = text;
        this.options = newOptions;
        this.annotationTag = groupTag;
        this.color = Colors.Badges.Blue;
        if (this.options.HasOption(TooltipOptions.ShowOnStart))
        {
            // Take(1) on the target's Update stream calls AnimateIn once, on the first frame the
            // target updates. AddTo ties the subscription to the target's lifetime, and
            // Disposables holds it as well.
            base.Disposables.Add(base.anchor.Target.UpdateAsObservable().Take(1).Subscribe(new Action<Unit>(this.AnimateIn)).AddTo(base.anchor.Target));
        }
        this.TagWithGroup(groupTag);
    }




    public static string RegisterGroup(string newGroupTag, AnnotationGroupProperties newGroupProperties)
    {
        // The member list is created only for a new tag, so registering again keeps the existing
        // members and only replaces the flags.
        if (!YUIAnnotation.groups.ContainsKey(newGroupTag))
        {
            YUIAnnotation.groups.Add(newGroupTag, new List<YUIAnnotation>());
        }
        YUIAnnotation.groupProperties[newGroupTag] = newGroupProperties;
        return newGroupTag;
    }




    public static bool HandleGroupProperties(AnnotationGroupProperties newGroupProperty, string groupTag)
    {
        if (string.IsNullOrEmpty(groupTag))
        {
            return false;
        }
        // The tag must already be registered, or the dictionary lookup throws. It returns false
        // when the group lacks the flag, so the caller handles only its own member.
        if ((YUIAnnotation.groupProperties[groupTag] & newGroupProperty) == 0)
        {
            return false;
        }
        List<YUIAnnotation> groupMembers = YUIAnnotation.groups[groupTag];
        // Other flags only report true; SingleMemberDismissesAll also hides every member, the
        // caller included.
        if (newGroupProperty != AnnotationGroupProperties.SingleMemberDismissesAll)
        {
            return true;
        }
        groupMembers.ForEach(delegate (YUIAnnotation annotation)
        {
            annotation.Show(false);
        });
        return true;
    }




    public YUIAnnotation SetColor(Color newColor)
    {
        this.color = newColor;
        return this;
    }




    public override void Dispose()
    {
        base.Dispose();
        if (string.IsNullOrEmpty(this.annotationTag))
        {
            return;
        }
        // Clearing the tag after removal makes a second Dispose return early.
        YUIAnnotation.groups[this.annotationTag].Remove(this);
        this.annotationTag = null;
    }




    protected override YUIAnnotationView CreateView()
    {
        return YUIAnnotationView.Create(this.text, base.anchor, this.options, this.annotationTag, this.color);
    }




    protected override void OnConfigureTrigger(global::UnityEngine.UI.Selectable target)
    {


        // Only sticky annotations get a pointer trigger; a platform that is neither mobile nor
        // standalone gets none.
        if (!this.options.HasOption(TooltipOptions.Sticky))
        {
            return;
        }


        if (PlatformDefines.Mobile)
        {
            Disposables.Add(target.OnPointerClickAsObservable().Subscribe(new Action<PointerEventData>(this.OnClickToggle)));
        }
        else if (PlatformDefines.Standalone)
        {
            Disposables.Add(target.OnPointerEnterAsObservable().Subscribe(new Action<PointerEventData>(this.OnHoveredOn)));
            Disposables.Add(target.OnPointerExitAsObservable().Subscribe(new Action<PointerEventData>(this.OnHoveredOff)));
        }
    }




    private void TagWithGroup(string groupTag)
    {
        if (string.IsNullOrEmpty(groupTag))
        {
            return;
        }
        if (!YUIAnnotation.groups.ContainsKey(groupTag))
        {
            YUIAnnotation.Log.Error("Can't tag this annotation because there's no group registered for the tag '{0}'.", new object[]
            {
                groupTag
            });
            return;
        }
        YUIAnnotation.groups[groupTag].Add(this);
        this.annotationTag = groupTag;
    }


    private static readonly YLog Log = new YLog("YUIAnnotation", YLog.Level.DEBUG);


    /// <summary>
    /// Tag to members, shared by every annotation; members stay listed until they are disposed.
    /// </summary>
    private static readonly Dictionary<string, List<YUIAnnotation>> groups = new Dictionary<string, List<YUIAnnotation>>();


    private static readonly Dictionary<string, AnnotationGroupProperties> groupProperties = new Dictionary<string, AnnotationGroupProperties>();


    private void AnimateIn(Unit _)
    {
        this.Show(true);
        if (this.options.HasOption(TooltipOptions.PlayPointingAnimation))
        {
            // Runs after Show; the view waits for OnReady before it starts moving.
            base.view.AnimatePointing();
        }
    }


    private void OnClickToggle(PointerEventData pointerEventData)
    {
        this.ToggleView();
    }


    private void OnHoveredOn(PointerEventData pointerEventData)
    {
        this.Show(true);
    }


    private void OnHoveredOff(PointerEventData pointerEventData)
    {
        this.Show(false);
    }
}
