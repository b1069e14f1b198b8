/*
 * Settable properties for an education user: entitlements, instruments, teaching roles, school,
 * and whether they want students.
 */
using System.Collections.Generic;

public class EduUser
{
    public string Entitlements { get; set; }
    public List<Instrument> SupportedInstruments { get; set; }

    public List<string> Teaches { get; set; }
    public List<string> WorksAs { get; set; }

    public string School { get; set; }

    public bool WantsStudents { get; set; }
}
