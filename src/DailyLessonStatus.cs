/*
 * JSON-mapped daily-lesson status: a status code, the next lesson time in UTC, per-stage statuses
 * keyed by stage, and metrics, all with private setters so callers can only read them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

public class DailyLessonStatus {
	[JsonProperty("status_code")]
	public DailyLessonStatusCode StatusCode {
		get;
		private set;
	}

	[JsonProperty("next_lesson_utc")]
	public DateTime NextLessonUTC {
		get;
		private set;
	}

	[JsonProperty("stages")]
	public Dictionary<DailyLessonKey, DailyLessonStageStatus> StageStatuses {
		get;
		private set;
	}

	[JsonProperty("metrics")]
	public DailyLessonMetrics Metrics {
		get;
		private set;
	}
}

public class DailyLessonStageStatus {
	[JsonConstructor]
	public DailyLessonStageStatus(float length, float runtime, LearnPathType? path = null, int? variant = null) {
		Length = TimeSpan.FromSeconds(length);
		Runtime = TimeSpan.FromSeconds(runtime);
		Path = path;
		Variant = variant;
	}

	public TimeSpan Length {
		get;
		private set;
	}

	public TimeSpan Runtime {
		get;
		private set;
	}

	public LearnPathType? Path {
		get;
		private set;
	}

	public int? Variant {
		get;
		private set;
	}
}
