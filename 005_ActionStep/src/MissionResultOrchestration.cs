public class MissionResultOrchestration : BNRVSdA {
	public void PlayWellDone () {
		FIdMELe (NGaSVFf.WOVOAbB.SES_WellDone, 0, false);
	}

	public void PlayMissionPassed () {
		RJAPdPf.NDBSCYf (VXOMTUe.MissionPassed);
		// The looping flag is true here only, for the success loop sound.
		FIdMELe (NGaSVFf.WOVOAbB.SES_SuccessLoop, 0, true);
	}

	public void PlayHighscore () {
		XWMVNHA (NGaSVFf.WOVOAbB.SES_Highscore, NGaSVFf.WOVOAbB.SES_SuccessLoop, 0);
	}
}
