/// <summary>
/// Parses the enrollment type from the link and, for a teacher enrollment, opens the teacher
/// enrollment form.
/// </summary>
public class EnrollmentFollower : Follower
{
    public enum EnrollmentType
    {
        Undefined = 0,
        Teacher
    }

    public EnrollmentFollower(string enrollmentType)
    {
        // Values ToEnum cannot map fall back to Undefined, which Follow ignores.
        TypeOfEnrollment = enrollmentType.ToEnum(EnrollmentType.Undefined);
    }

    public EnrollmentType TypeOfEnrollment { get; private set; }
    
    public override void Follow()
    {
        switch (TypeOfEnrollment)
        {
            case EnrollmentType.Teacher:
                SimpleMenuPage<TeacherEnrollmentForm>.Show();
                break;
        }
    }
}
