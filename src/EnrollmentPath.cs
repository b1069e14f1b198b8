/// <summary>
/// Converts the link's enrollment type to an enum with Undefined as the fallback. Only Teacher
/// opens the teacher enrollment form, and other values do nothing.
/// </summary>
public class EnrollmentPath : DeepLinkPath
{
    public EnrollmentPath(string enrollmentType)
    {
        TypeOfEnrollment = enrollmentType.ToEnum(EnrollmentType.Undefined);
    }

    public EnrollmentType TypeOfEnrollment { get; private set; }

    public override void Follow(string origin)
    {
        switch (TypeOfEnrollment)
        {
            case EnrollmentType.Teacher:
                SimpleMenuPage<TeacherEnrollmentForm>.Show();
                break;
        }
    }

    public enum EnrollmentType
    {
        Undefined, Teacher
    }
}
