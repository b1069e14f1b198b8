/*
 * Describes a teacher's profile: entitlements, supported instruments, what they teach and work as,
 * their school, and whether they want students.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public class TeacherProfile
{
    public string Entitlements { get; set; }
    public List<Instrument> SupportedInstruments { get; set; }
    public List<string> Teaches { get; set; }
    public List<string> WorksAs { get; set; }
    public string School { get; set; }
    public bool WantsStudents { get; set; }
}
