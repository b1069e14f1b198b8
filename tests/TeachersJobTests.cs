using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine.UI;
using Xunit;

// The teachers' and the students' jobs beyond the classroom's invitation (ClassroomJobTests): homework, a teacher's
// invitation accepted, a second instrument, becoming a teacher. The game started as the Player starts it, the input
// through the Player's commands, the game's server stand-in in-process.
[Collection("Engine")]
public class TeachersJobTests : JobRun
{
    GameServer.User Teacher(string name)
    {
        GameServer.User teacher = Onboarded(name);
        teacher.TeacherId = server.Store.NewId();
        teacher.TeacherProfile = new JsonObject { ["entitlements"] = "invite_students", ["teaches"] = new JsonArray("guitar") };
        return teacher;
    }

    void Student(GameServer.User teacher, GameServer.User student, bool accepted = true, string instrument = "guitar")
    {
        server.Store.Invites.Add(new GameServer.Invite { Code = server.Store.NewId(), TeacherUserId = teacher.Id, StudentUserId = student.Id, Instrument = instrument, Accepted = accepted });
    }

    // Job: a teacher gives his student homework: from the student's row menu a song three times; on the student's page
    // (his missions, a mission's tasks) the mission to master, then stars. The server keeps the three.
    [Fact]
    public void ATeacherGivesHomeworkFromTheRowMenuAndTheStudentsPage()
    {
        GameServer.User stu = Onboarded("stu");
        Student(Teacher("tom"), stu);
        List<List<string>> screens = Run("tom", @"press TopMenuButton[Edu].OnClicked
frames 60
press StudentListItem[stu].OnContextButtonClicked
press GenericContextPopup.OnButtonClicked 0
frames 60
press ScrollListItem[Play songs].TriggerAction
type AddAssignmentForm.SongSearchInput open
press AddAssignmentForm.OnSongSearchInputUpdated
frames 30
press AssignmentFormSongRow[Open A].OnButtonClicked
press ScrollListItem[3 times].TriggerAction
press AddAssignmentForm.OnSubmitClicked
frames 60
press StudentListItem[stu].OnClicked
frames 60
press StudentMissionView[Welcome].OnClick
frames 30
screen
key Escape
press BottomMenuButton[Assignments].OnClicked
press StudentSyllabusMenuPage.OnAddAssignmentPressed
frames 60
press ScrollListItem[Master missions].TriggerAction
press ScrollListItem[Start].TriggerAction
press AssignmentFormMissionRow[Welcome].OnButtonClicked
press AddAssignmentForm.OnSubmitClicked
frames 30
press StudentSyllabusMenuPage.OnAddAssignmentPressed
frames 60
press ScrollListItem[Collect stars].TriggerAction
press ScrollListItem[100].TriggerAction
press AddAssignmentForm.OnSubmitClicked
frames 30");
        Assert.Equal("StudentMissionMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"A tour\"", screens[0]);
        Assert.Equal(new[] { "play_song 3 guitar-open-a", "master_mission 0 start", "collect_stars 100 " },
            server.Store.Assignments.Select(a => a.Kind + " " + (a.Times + a.Stars) + " " + (a.SongId ?? a.MissionId)));
        NoException();
    }

    // Job: a teacher switches his student's page to the student's other instrument (the page's bass button, the
    // selector's last): the page lists the bass's missions at once.
    [Fact]
    public void TheStudentsPageShowsTheInstrumentItsTeacherSwitchedTo()
    {
        GameServer.User stu = Onboarded("stu"), tom = Teacher("tom");
        Student(tom, stu);
        Student(tom, stu, instrument: "bass");
        List<List<string>> screens = Run("tom", "press TopMenuButton[Edu].OnClicked\nframes 60\npress StudentListItem[stu].OnClicked\nframes 60\n"
            + "screen\npress StudentInstrumentButton.OnClick\nframes 60\nscreen");
        Assert.Contains("    shows: \"First notes\"", screens[0]);
        Assert.Equal("StudentSyllabusMenuPage", Top(screens[1]));
        Assert.Contains("    shows: \"First grooves\"", screens[1]);
        NoException();
    }

    // Job: a player follows a teacher's invitation link: her profile page lists the teacher with the invitation pending;
    // accepted, the server has her his student and the row shows him as her active teacher (no accept or refuse).
    [Fact]
    public void APlayerAcceptsATeachersInvitation()
    {
        GameServer.User nell = Onboarded("nell");
        Student(Teacher("tess"), nell, accepted: false);
        Run("nell", "link privaren://invite/teacher\nframes 60\nscreen\npress TeacherRow.OnClickAccept\nframes 90");
        // The push question after an acceptance (asked at most twice a week): no thanks.
        if (MenuPage<GenericChoicePopup>.IsTopmost()) Do("press GenericChoicePopup.OnButtonClicked 1");
        Do("frames 60\nscreen");
        List<List<string>> screens = Screens();
        Assert.Contains("    shows: \"Pending invitation: guitar\"", screens[0]);
        Assert.True(server.Store.Invites.Single().Accepted);
        Assert.Contains("    shows: \"Active teacher\"", screens[1]);
        Assert.DoesNotContain("    shows: \"Pending invitation: \"", screens[1]);
        NoException();
    }

    // Job: a teacher adds an instrument to her student from his row menu: the invitation form offers the instruments he
    // has not; the bass: a second invitation, kept pending beside the guitar's.
    [Fact]
    public void ATeacherInvitesHerStudentForAnotherInstrument()
    {
        GameServer.User nell = Onboarded("nell");
        Student(Teacher("tess"), nell);
        List<List<string>> screens = Run("tess", @"press TopMenuButton[Edu].OnClicked
frames 60
press StudentListItem[nell].OnContextButtonClicked
press GenericContextPopup.OnButtonClicked 3
frames 10
screen
press StudentInviteFormInstrument[Bass].OnClick
press StudentInviteForm.OnInviteClicked
frames 30");
        Assert.Equal("StudentInviteForm", Top(screens[0]));
        Assert.DoesNotContain("    shows: \"Guitar\"", screens[0]);
        Assert.Equal(new[] { "guitar True", "bass False" }, server.Store.Invites.Select(i => i.Instrument + " " + i.Accepted));
        NoException();
    }

    // Job: a player becomes a teacher: the enrolment form's send button enables once her name, school, an instrument and
    // a work option are given; sent, the server has her a teacher of the guitar.
    [Fact]
    public void APlayerBecomesATeacher()
    {
        GameServer.User nell = Onboarded("nell");
        Run("nell", @"press TopMenuButton[Settings].OnClicked
press BottomMenuButton[Profile].OnClicked
frames 10
press ProfileSettingsMenuPage.OnEnrollTeacherClicked
frames 30
type TeacherEnrollmentForm.FirstName Nell
type TeacherEnrollmentForm.LastName Lund
type TeacherEnrollmentForm.SchoolName Nell's music room
press TeacherEnrollmentForm.SelectInstrument Guitar
press TeacherEnrollmentForm.SelectWorkOption 2");
        Assert.True(MenuPage<TeacherEnrollmentForm>.Instance.SubmitButton.GetComponent<Button>().enabled);
        Do("press TeacherEnrollmentForm.OnSubmitClicked\nframes 60");
        Assert.NotNull(nell.TeacherProfile);
        Assert.Equal(("guitar", "private_teacher", "Nell's music room"),
            ((string)nell.TeacherProfile["teaches"][0], (string)nell.TeacherProfile["worksAs"][0], (string)nell.TeacherProfile["school"]));
        NoException();
    }
}
