using System.Collections;
using UniRx;

public static class ProfileLevelProgressManager
{
    private static int m_Lead;
    private static int m_Rhythm;

	/// <summary>
	/// The levels are kept in static fields until the syllabus is ready to apply them.
	/// </summary>
	public static void SkipToLevel(int lead, int rhythm)
    {
        m_Lead = lead;
        m_Rhythm = rhythm;

        SingletonBehaviour<ProfileManager>.Instance.SetOnboardingCompletedForCurrentInstrument();

        //If syllabus info isn't loaded change call at load time
        if (Syllabi.CurrentSyllabus != null)
        {
            SyllabusCompleteWithValues(true);
        }
        else
        {
            // Removing before adding keeps a single subscription even when this is called
            // repeatedly.
            SyllabusManager.OnSyllabusLoadFinished -= SyllabusCompleteWithValues;
            SyllabusManager.OnSyllabusLoadFinished += SyllabusCompleteWithValues;
        }
    }

    private static void SyllabusCompleteWithValues(bool success)
    {
        // After a failed load the handler stays subscribed, so a later successful load still
        // applies the skip.
        if (!success)
        {
            return;
        }

        SyllabusManager.OnSyllabusLoadFinished -= SyllabusCompleteWithValues;

        SingletonBehaviour<ProfileManager>.Instance.SetOnboardingCompletedForCurrentInstrument();

        SingletonBehaviour<CoroutineRunner>.Instance.StartCoroutine(ActualSkip());
    }

    static IEnumerator ActualSkip()
    {
        // Waits until the welcome-back screen has closed.
        while (WelcomeBackScreen.Visible.Value)
        {
            yield return null;
        }

        Syllabus curSyl = Syllabi.CurrentSyllabus;

        var leadLevel = curSyl.GetMissionForSkillLevel(m_Lead, "Lead");
        var rhythmLevel = curSyl.GetMissionForSkillLevel(m_Rhythm, "Rhythm");


        // The lower level decides, and ties go to lead. For example, lead 3 with rhythm 5 uses the
        // lead profile at 3.
        var ActualGoal = m_Lead <= m_Rhythm ? leadLevel : rhythmLevel;


        ActualGoal.Focus(false, true, null);

        //Update the Profile with this goal's information
        SingletonBehaviour<ProfileManager>.Instance.SaveProfile(ProfileManager.ProfileSaveMode.UpdateProgress);
        SingletonBehaviour<ProfileManager>.Instance.NotifyProfileChanges();
    }
}
