using Newtonsoft.Json;
using System.Collections.Generic;

public class TeacherInfo
{
	/// <summary>
	/// Read from and written to the JSON key "tid" rather than the property name.
	/// </summary>
	[JsonProperty("tid")]
	public string TeacherId { get; set; }

	public string Name { get; set; }

	public List<Instrument> Instruments { get; set; }

	/// <summary>
	///     Invitations sent, but not accepted by the student.
	/// </summary>
	public Dictionary<Instrument, string> Pending { get; set; }

	public string Avatar { get; set; }
}
