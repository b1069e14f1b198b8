/*
 * Static helpers for the song selection screen, each class working on its own. AccuracyUtils picks
 * the current mission and category from the loaded syllabus, the last clicked mission and mission
 * progress, and reads the current profile's stars for a category. StringUtils builds English
 * ordinal suffixes and turns skill markers into card names per instrument. TransformExtentions
 * writes single components of Transform and RectTransform values and tests whether a RectTransform
 * overlaps the screen on one axis. TimeUtils writes and reads UTC timestamps in one fixed pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AccuracyUtils
{
    public const MissionCategory DefaultCategory = MissionCategory.Lead;

    /// <summary>
    /// Order of precedence: no syllabus gives null; a stored last clicked mission name wins and its
    /// lookup result is returned even if null; otherwise the furthest mission in the category is
    /// used.
    /// </summary>
    public static Mission GetCurrentMission(MissionCategory category = MissionCategory.Lead)
    {
        if (Syllabi.CurrentSyllabus == null)
        {
            return null;
        }
        if (!string.IsNullOrEmpty(PrivarenSettings.LastMissionClicked))
        {
            var mission = Syllabi.CurrentSyllabus.GetMission(PrivarenSettings.LastMissionClicked);
            return mission;
        }
        var currentMission = MissionProgress.GetFurthestMission(category);
        if (currentMission == null)
        {
            // Falls back to the first category, in GetAllCategories order, that has a furthest
            // mission; First throws InvalidOperationException if none does.
            currentMission = MissionProgress.GetAllCategories().Select(c => MissionProgress.GetFurthestMission(c)).First(m => m != null);
        }
        return currentMission;
    }

    public static MissionCategory GetCurrentSkillType()
    {
        // The category goes through its string name, so a name that is not a MissionCategory
        // member comes back as Lead.
        return StringToSkillType(MissionProgress.GetCurrentCategory().ToString());
    }

    public static IEnumerable<MissionCategory> AllSkillTypes()
    {
        return Enum.GetValues(typeof(MissionCategory)).Cast<MissionCategory>();
    }

    /// <summary>
    /// Set difference over the enum values; with no arguments every value is returned.
    /// </summary>
    public static IEnumerable<MissionCategory> ExceptSkillTypes(params MissionCategory[] skilltypes)
    {
        return AccuracyUtils.AllSkillTypes().Except(skilltypes);
    }

    public static float? GetPercentLearned(MissionCategory SkillType)
    {
        return GetPercentLearned(SkillType.ToString());
    }

    public static float? GetPercentLearned(string SkillType)
    {
        // No profile id (null or empty) gives null rather than zero; otherwise the current
        // profile's stars for the category name are widened to float.
        return String.IsNullOrEmpty(ProfileManager.CurrentProfileId) ? default(float?) : (float?)SingletonBehaviour<ProfileManager>.Instance.Current.GetCategoryStars(SkillType);
    }

    public static MissionCategory StringToSkillType(string skillType)
    {
        try
        {
            // Enum.Parse here is case-sensitive and throws on null, empty or unknown names; each
            // of these is caught and mapped to Lead.
            return (MissionCategory)Enum.Parse(typeof(MissionCategory), skillType);
        }
        catch
        {
            return MissionCategory.Lead;
        }
    }
}

public static class StringUtils
{
    public static string GetOrdinalSuffix(int number)
    {
        // Numbers ending in 10 to 20 take "th", so 112 gives "th" while 21 gives 21 % 10 = 1,
        // "st". Negative input keeps its sign in C# remainders, so -1 gives "th".
        int n = number % 100;
        if (n >= 10 && n <= 20)
        {
            return "th";
        }
        n = number % 10;
        if (n == 1)
        {
            return "st";
        }
        if (n == 2)
        {
            return "nd";
        }
        if (n == 3)
        {
            return "rd";
        }
        return "th";
    }

    public static string markerToSkillCard(string _skillType, Instrument instrument, bool showKnowledge = true)
    {
        // Prefix matches ignore case. Bass drops knowledge markers only when showKnowledge is
        // true; guitar renames lead and solo to Classical and rhythm and band to Pop; any other
        // marker comes back unchanged.
        if (instrument == Instrument.Bass && showKnowledge && _skillType.StartsWith("knowledge", StringComparison.InvariantCultureIgnoreCase))
        {
            return string.Empty;
        }
        else if (instrument == Instrument.Guitar)
        {
            if (_skillType.StartsWith("lead", StringComparison.InvariantCultureIgnoreCase) || _skillType.StartsWith("solo", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Classical";
            }
            else if (_skillType.StartsWith("rhythm", StringComparison.InvariantCultureIgnoreCase) || _skillType.StartsWith("band", StringComparison.InvariantCultureIgnoreCase))
            {
                return "Pop";
            }
        }
        return _skillType;
    }

    public static string markerToSkillCard(string _skillType)
    {
        // Uses the current profile's instrument with showKnowledge left true.
        return markerToSkillCard(_skillType, ProfileManager.CurrentInstrument);
    }
}

public static class TransformExtentions
{
    /// <summary>
    /// Vector3 is a struct, so this edits a copy and the caller must assign it back to the
    /// property. The index must be 0 to 2, or the Vector3 indexer throws.
    /// </summary>
    private static Vector3 SetVectorValue(Vector3 vec, int index, float newValue)
    {
        vec[index] = newValue;
        return vec;
    }

    private static void SetPositionValue(this Transform trans, int index, float val)
    {
        trans.localPosition = SetVectorValue(trans.localPosition, index, val);
    }

    /// <summary>Sets local position.x.</summary>
    public static void SetPosX(this Transform trans, float value)
    {
        trans.SetPositionValue(0, value);
    }

    /// <summary>Sets local position.y.</summary>
    public static void SetPosY(this Transform trans, float value)
    {
        trans.SetPositionValue(1, value);
    }

    /// <summary>Sets local position.z.</summary>
    public static void SetPosZ(this Transform trans, float value)
    {
        trans.SetPositionValue(2, value);
    }

    private static void SetScaleValue(this Transform trans, int index, float val)
    {
        trans.localScale = SetVectorValue(trans.localScale, index, val);
    }

    /// <summary>Sets localScale.x.</summary>
    public static void SetScaleX(this Transform trans, float value)
    {
        trans.SetScaleValue(0, value);
    }

    /// <summary>Sets localScale.y.</summary>
    public static void SetScaleY(this Transform trans, float value)
    {
        trans.SetScaleValue(1, value);
    }

    /// <summary>Sets localScale.z.</summary>
    public static void SetScaleZ(this Transform trans, float value)
    {
        trans.SetScaleValue(2, value);
    }

    /// <summary>Sets localEulerAngles.x.</summary>
    public static void SetRotationX(this Transform trans, float value)
    {
        trans.localEulerAngles = SetVectorValue(trans.localEulerAngles, 0, value);
    }

    /// <summary>Copies transform values.</summary>
    /// <param name="transform">Transform to copy from.</param>
    /// <param name="copyParent">Also copy the parent.</param>
    public static void CopyFrom(this Transform _to, Transform transform, bool copyParent = true)
    {
        if (copyParent == true)
        {
            // The parent is set before the local values are copied, so those values end up
            // relative to the new parent and not to whatever world pose SetParent kept.
            _to.SetParent(transform.parent);
        }
        _to.localPosition = transform.localPosition;
        _to.localScale = transform.localScale;
        _to.localEulerAngles = transform.localEulerAngles;
    }

    /// <summary>Sets pivot.x position.</summary>
    public static void SetPivotX(RectTransform trans, float value)
    {
        // pivot is a struct property, so it is read, changed and assigned back as a whole.
        Vector2 pivot = trans.pivot;
        pivot.x = value;
        trans.pivot = pivot;
    }

    /// <summary>Sets pivot.Y position.</summary>
    public static void SetPivotY(RectTransform trans, float value)
    {
        Vector2 pivot = trans.pivot;
        pivot.y = value;
        trans.pivot = pivot;
    }

    /// <summary>Sets RectTransform size.</summary>
    public static void SetWidth(this RectTransform trans, float newWidth)
    {
        // sizeDelta equals the visible size only when the anchors meet at one point; with
        // stretched anchors it is the difference from the anchor rect.
        trans.sizeDelta = new Vector2(newWidth, trans.sizeDelta.y);
    }

    /// <summary>Sets RectTransform size.</summary>
    public static void SetHeight(this RectTransform trans, float height)
    {
        trans.sizeDelta = new Vector2(trans.sizeDelta.x, height);
    }

    /// <summary>Gets RectTransform size.</summary>
    public static float GetWidth(this RectTransform trans)
    {
        return trans.sizeDelta.x;
    }

    /// <summary>Gets RectTransform size.</summary>
    public static float GetHeight(this RectTransform trans)
    {
        return trans.sizeDelta.y;
    }

    /// <summary>Sets anchoredPosition.x.</summary>
    public static void SetAnchoredPositionX(RectTransform trans, float value)
    {
        trans.anchoredPosition = new Vector2(value, trans.anchoredPosition.y);
    }

    /// <summary>Sets anchoredPosition.y.</summary>
    public static void SetAnchoredPositionY(RectTransform trans, float value)
    {
        trans.anchoredPosition = new Vector2(trans.anchoredPosition.x, value);
    }

    /// <summary>Copies rect transform values.</summary>
    /// <param name="transform">RectTransform to copy from.</param>
    public static void CopyFrom(this RectTransform rect, RectTransform transform)
    {
        // Anchors and pivot are not copied, so the result matches the source only when those
        // already agree. offsetMin, offsetMax and sizeDelta come from the same source, so the
        // later writes stay consistent with the earlier ones.
        rect.anchoredPosition3D = transform.anchoredPosition3D;
        rect.offsetMax = transform.offsetMax;
        rect.offsetMin = transform.offsetMin;
        rect.sizeDelta = transform.sizeDelta;
    }

    /// <summary>
    /// Determines if object is on screen.
    /// </summary>
    /// <param name="rect">RectTransform to check.</param>
    /// <param name="cachedPos">Cached object position. If position is changed, corner genration function will be called.</param>
    /// <param name="cachedCorners">Cached world corners, recomputed only when the position changes.</param>
    public static bool isOnScreen(this RectTransform rect, ref Vector2 cachedPos, ref Vector3[] cachedCorners, int xy = 1)
    {
        // xy selects the axis, 0 for x and 1 for y. Corners are refreshed only when the cached
        // coordinate differs from the current one, so cachedCorners must hold four valid corners
        // whenever the two match.
        if (cachedPos[xy] != rect.position[xy])
        {
            rect.GetWorldCorners(cachedCorners);
            cachedPos[xy] = rect.position[xy];
        }
        // Despite the names, left ends up as the largest coordinate on the axis and right as the
        // smallest.
        float left;
        float right;
        left = right = cachedCorners[0][xy];
        for (int i = 1; i < 4; i++)
        {
            if (cachedCorners[i][xy] > left)
            {
                left = cachedCorners[i][xy];
            }
            else if (cachedCorners[i][xy] < right)
            {
                right = cachedCorners[i][xy];
            }
        }
        // True when the rect overlaps the screen span at all, so partly visible counts. Corners at
        // y -50 to 30 with a height of 1080 give 30 > 0 and -50 < 1080, so true. Corners are
        // compared with Screen pixels, so they must be in pixel units.
        return (left > 0) && (right < (xy == 0 ? Screen.width : Screen.height));
    }
}

public static class TimeUtils
{
    public static DateTime Now()
    {
        return DateTime.UtcNow;
    }

    public static string NowISOString()
    {
        DateTime now = Now();
        return ToISOString(now);
    }

    public static string ToISOString(DateTime now)
    {
        // The T and Z are written as literal characters and fractions of a second are dropped, so
        // the Z suffix is accurate only for UTC input such as Now().
        return now.ToString("yyyy-MM-ddTHH:mm:ssZ", System.Globalization.CultureInfo.InvariantCulture);
    }

    public static bool TryParseExact(string date, out DateTime result)
    {
        // Accepts only the exact pattern ToISOString writes, with the invariant culture.
        return DateTime.TryParseExact(
                                date,
                                "yyyy-MM-ddTHH:mm:ssZ",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.AdjustToUniversal,
                                out result);
    }

    public static bool TryParse(string date, out DateTime result)
    {
        // Same pattern as TryParseExact, but passes AssumeUniversal instead of AdjustToUniversal,
        // so the same string can yield a different clock value and Kind from the two methods.
        return DateTime.TryParseExact(
                                date,
                                "yyyy-MM-ddTHH:mm:ssZ",
                                System.Globalization.CultureInfo.InvariantCulture,
                                System.Globalization.DateTimeStyles.AssumeUniversal,
                                out result);
    }

    public static string Format(string date, string formatString)
    {
        DateTime d;
        // Input that does not parse is returned unchanged. The output uses the current culture
        // because no provider is passed.
        return TryParse(date, out d) ? d.ToString(formatString) : date;
    }
}
