using UniRx;
using UnityEngine;

/// <summary>
/// Provides access to a nested structure of callbacks, where the total progress is the average of the
/// progress that the callbacks report.
/// All callbacks should be finished before the progress reaches 1.0f
/// </summary>
public class ProgressCallback
{
	private readonly IProgress<float> progress;
	private readonly float partReportScale;
	private readonly float[] reports;

	public ProgressCallback (IProgress<float> progress, int partNumber)
	{
		this.progress = progress;
		// Each part is scaled by 1/partNumber, so with 4 parts a report of 1.0 from one part adds
		// 0.25 to the total.
		partReportScale = 1.0f / partNumber;
		reports = new float[partNumber];
	}

	public IProgress<float> this [int key]
	{
		get
		{
			return new Progress<float>(val =>
				{
					// Storing the scaled value per key makes a repeated report from a part replace
					// its earlier one instead of adding to it.
					reports[key] = val * partReportScale;

					float sumOfReports = 0.0f;

					for (int i = 0; i < reports.Length; i++)
					{
						sumOfReports += reports[i];
					}

					// The total is the sum of every part's latest scaled report, so it reaches 1.0
					// only when all parts report 1.0.
					this.progress.Report(sumOfReports);
				});
		}
	}
}
