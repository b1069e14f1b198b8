/*
 * Shows a floating box, anchored to a selectable, with one section per activity goal category,
 * ordered by category and marking the current goal. The constructor subscribes to a static
 * option-selected event and Dispose unsubscribes. When an option is picked, the goal is saved
 * through the repository and the box closes. For a dummy profile, the save is instead passed as a
 * callback to the create-account page.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ProfileActivityGoalCatalog : YUIFloatingBox
{
    private static readonly GameObjectPrototype<ProfileActivityGoalCatalogSectionView> SectionPrefab = new GameObjectPrototype<ProfileActivityGoalCatalogSectionView>("ProfileActivityGoalCatalogSection");
    private List<KeyValuePair<ActivityType, ActivityData.BaseGoalActivity>> goals;
    private UniRx.Tuple<ActivityType, int> currentGoal;

    public ProfileActivityGoalCatalog(Dictionary<ActivityType, ActivityData.BaseGoalActivity> goals, UniRx.Tuple<ActivityType, int> currentGoal, Selectable anchor) :
        base(new YUIFloatingBoxAnchor(anchor, null, YUIFloatingBoxAnchor.Side.Center, 0f))
    {
        // Sorting by the ActivityType key fixes the section order, because dictionary enumeration
        // order is not guaranteed.
        this.goals = goals.OrderBy(GetCategory).ToList();
        this.currentGoal = currentGoal;

        // The event is static, so each live catalog stays subscribed until Dispose removes this
        // handler.
        ProfileActivityGoalCatalogOptionView.OptionSelected += OnOptionSelected;
    }

    public override void Dispose()
    {
        base.Dispose();

        ProfileActivityGoalCatalogOptionView.OptionSelected -= OnOptionSelected;
    }

    protected override YUIFloatingBoxView CreateView()
    {
        var view = base.CreateView()
            .SetContentLayout(LayoutInfo.Horizontal);

        for (var i = 0; i < goals.Count; i++)
        {
            var entry = goals[i];
            var section = Object.Instantiate(SectionPrefab.Reference);
            // The last-section flag is true only for the final entry; with three goals, that is i
            // == 2.
            section.Initialize(entry.Value, currentGoal, i == goals.Count - 1);

            view.AddContent(section.transform as RectTransform);
        }

        return view;
    }

    private void OnOptionSelected(int goalValue, ActivityType category)
    {
        if (SingletonBehaviour<ProfileManager>.Instance.IsDummyProfile)
        {
            CreateAccountMenuPage.Show(() => ProfileActivityRepository.UpdateGoalActivity(category, goalValue));
        }
        else
        {
            ProfileActivityRepository.UpdateGoalActivity(category, goalValue);
        }

        // Runs in both branches, so a dummy profile's box closes before the deferred update has
        // necessarily run.
        Close();
    }

    private static ActivityType GetCategory(KeyValuePair<ActivityType, ActivityData.BaseGoalActivity> pair)
    {
        return pair.Key;
    }
}
