using System.Collections.Generic;

/// <summary>
/// The server's answer to a teacher's student list request.
/// </summary>
public class StudentProfiles
{
    public List<Student> Students { get; set; }
}
