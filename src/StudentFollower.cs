/// <summary>
/// For teachers only, opens the classroom page and, given a student id, loads that student and
/// opens their syllabus or assignments tab. The loading screen covers the fetch and is hidden after
/// the student is shown.
/// </summary>
public class StudentFollower : Follower
{
    public StudentFollower()
    {
    }

    /// <summary>
    /// A lone student id defaults to the syllabus section.
    /// </summary>
    public StudentFollower(string studentId) : this(studentId, "syllabus")
    {
    }

    public StudentFollower(string studentId, string sectionKey)
    {
        StudentId = studentId;
        SectionKey = sectionKey;
    }

    public string StudentId { get; private set; }
    public string SectionKey { get; private set; }

    public override void Follow()
    {
        if (!ClassroomManager.IsTeacher)
        {
            return;
        }

        TopMenuPage<ClassroomMenuPage>.Show();

        if (string.IsNullOrEmpty(StudentId))
        {
            return;
        }

        GenericLoadingScreen.Show("Loading student...");

        ClassroomManager.GetStudent(StudentId, true, student =>
        {
            ShowStudent(student, SectionKey);
			GenericLoadingScreen.Hide();
        });
    }

    private static void ShowStudent(Student student, string sectionKey = null)
    {
        // A student that could not be loaded shows an error instead of a tab.
        if (student == null)
        {
            GenericErrorPopup.Show("The student does not exist or could not be loaded.");
            return;
        }
        
        switch (sectionKey)
        {
            case "assignments":
                // Tab index 1 for assignments; syllabus and any other key use index 0.
                StudentSyllabusMenuPage.Show(student, 1);
                break;

            case "syllabus":
            default:
                StudentSyllabusMenuPage.Show(student, 0);
                break;
        }
    }
}
