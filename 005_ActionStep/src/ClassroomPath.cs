using Zenject;

public class ClassroomPath : DeepLinkPath
{
    private QUGFJFe classroom;

    public ClassroomPath() { }

    /// <summary>
    /// Zenject supplies the classroom service, and the section key is fixed to "syllabus".
    /// </summary>
    [Inject]
    public ClassroomPath(string studentId, QUGFJFe classroom) : this(studentId, "syllabus")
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
        // Only teachers get the classroom page.
        if (!classroom.IsTeacher) return;

        SimpleMenuPageBase<ClassroomMenuPage>.Show();

        // Without a student id, only the classroom page is shown.
        if (string.IsNullOrEmpty(StudentId)) return;

        GenericLoadingScreen.Show("Loading student...", string.Empty, false, null);
        classroom.GetStudentProfile(StudentId, true, OnStudentProfileLoaded);
    }

    private static void ShowStudent(cOcJIJB student, string sectionKey = null)
    {
        // A missing or failed student lookup shows an error instead of a page.
        if (student == null)
        {
            GenericErrorPopup.Show("The student does not exist or could not be loaded.", null);
            return;
        }

        // "assignments" opens tab 1, and every other key, including null, opens tab 0.
        switch (sectionKey)
        {
            case "assignments":
                StudentSyllabusMenuPage.Show(student, 1);
                break;
            case "syllabus":
            default:
                StudentSyllabusMenuPage.Show(student, 0);
                break;
        }
    }
    private void OnStudentProfileLoaded(cOcJIJB student)
    {
        ShowStudent(student, SectionKey);
        // The loading screen opened in Follow is hidden after the student page or error is shown.
        GenericLoadingScreen.Hide();
    }
}
