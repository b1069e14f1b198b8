/*
 * Opens the classroom page for teachers and, when a student ID is given, loads that student's
 * profile and shows it at a section. The router's container builds the path through the
 * Zenject-marked constructor, which supplies the teacher profile manager and fixes the section key
 * to "syllabus". A loading screen stays up from the request until the callback has shown the
 * student or an error popup.
 */
using Zenject;

public class ClassroomPath : DeepLinkPath
{
    private TeacherProfileManager classroom;

    public ClassroomPath() { }

    [Inject]
    public ClassroomPath(string studentId, TeacherProfileManager classroom) : this(studentId, "syllabus")
    {
        this.classroom = classroom;
    }
    
    private ClassroomPath(string studentId, string sectionKey)
    {
        StudentId = studentId;
        SectionKey = sectionKey;
    }

    public string StudentId { get; private set; }
    public string SectionKey { get; private set; }

    public override void Follow(string origin)
    {
        if (!classroom.IsTeacher) return;

        ClassroomMenuPage.Show();

        if (string.IsNullOrEmpty(StudentId)) return;

        GenericLoadingScreen.Show("Loading student...", string.Empty, false, null);
        classroom.GetStudentProfile(StudentId, true, OnStudentProfileLoaded);
    }

    private static void ShowStudent(Student student, string sectionKey = null)
    {
        // A null student shows an error popup and nothing else, and the caller still hides the
        // loading screen afterwards.
        if (student == null)
        {
            GenericErrorPopup.Show("The student does not exist or could not be loaded.", null);
            return;
        }

        // An "assignments" key shows the assignments section, and any other key, null included,
        // shows the syllabus.
        switch (sectionKey)
        {
            case "assignments":
                StudentSyllabusMenuPage.Show(student); MenuPage<StudentSyllabusMenuPage>.Instance.ShowAssignments();
                break;
            case "syllabus":
            default:
                StudentSyllabusMenuPage.Show(student); MenuPage<StudentSyllabusMenuPage>.Instance.ShowSyllabus();
                break;
        }
    }
    private void OnStudentProfileLoaded(Student student)
    {
        ShowStudent(student, SectionKey);
        GenericLoadingScreen.Hide();
    }
}
