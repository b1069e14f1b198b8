using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>The server's answer to /teacher/{tid}/students: the teacher's students.</summary>
public class GetStudentResponse
{
    [JsonProperty("students")]
    public List<Student> Students { get; set; }
}
