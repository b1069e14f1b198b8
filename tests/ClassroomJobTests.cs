using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The classroom as a teacher reaches it from the menu bar: the game started as the Player starts it, the input through
// the Player's commands, the game's server stand-in in-process.
[Collection("Engine")]
public class ClassroomJobTests : JobRun
{
    // Job: a teacher (her teacher profile lets her invite students) opens the Edu entry: her classroom has no students.
    // She looks for a student: a name nobody has finds no one, "ann" finds ann; the invitation form sends only once an
    // instrument is picked; the guitar: the invitation goes to the server, pending until ann accepts.
    [Fact]
    public void ATeacherFindsAStudentAndInvitesHer()
    {
        GameServer.User ann = Onboarded("ann");
        GameServer.User tess = Onboarded("tess");
        tess.TeacherId = server.Store.NewId();
        tess.TeacherProfile = new JsonObject { ["entitlements"] = "invite_students", ["teaches"] = new JsonArray("guitar") };
        List<List<string>> screens = Run("tess", @"
press TopMenuButton[Edu].OnClicked
frames 30
screen
press ClassroomMenuPage.OnAddStudentClicked
type StudentInviteMenuPage.SearchInput nobody
press StudentInviteMenuPage.OnSearchClicked
frames 30
screen
type StudentInviteMenuPage.SearchInput ann
press StudentInviteMenuPage.OnSearchClicked
frames 30
screen
press StudentSearchListItem[ann].OnInviteClicked
screen
press StudentInviteFormInstrument[Guitar].OnClick
press StudentInviteForm.RefreshSubmitButton
press StudentInviteForm.OnInviteClicked
frames 30
screen");
        Assert.Equal("ClassroomMenuPage", Top(screens[0]));
        Assert.Contains("    NoStudentsLabel: text \"You do not have any students.\"", screens[0]);
        Assert.DoesNotContain("    shows: \"ann\"", screens[1]);
        Assert.Contains("    shows: \"ann\"", screens[2]);
        Assert.Equal("StudentInviteForm", Top(screens[3]));
        Assert.Contains("    SubmitButton: button not active", screens[3]);
        Assert.Contains("    messageText: text \"Invitation was sent to ann\"", screens[4]);
        GameServer.Invite invite = Assert.Single(server.Store.Invites);
        Assert.Equal((tess.Id, ann.Id, "guitar", false), (invite.TeacherUserId, invite.StudentUserId, invite.Instrument, invite.Accepted));
    }

    // Job: a teacher's classroom links: privaren://classroom, her classroom with her student (one who accepted her
    // invitation); privaren://classroom/<his id>: the student's page (the link's path is made by the scene's container,
    // which hands it the classroom service its constructor asks for).
    [Fact]
    public void ClassroomLinksOpenTheClassroomAndAStudentsPage()
    {
        GameServer.User stu = Onboarded("stu");
        GameServer.User tom = Onboarded("tom");
        tom.TeacherId = server.Store.NewId();
        tom.TeacherProfile = new JsonObject { ["entitlements"] = "invite_students", ["teaches"] = new JsonArray("guitar") };
        server.Store.Invites.Add(new GameServer.Invite { Code = "c1", TeacherUserId = tom.Id, StudentUserId = stu.Id, Instrument = "guitar", Accepted = true });
        List<List<string>> screens = Run("tom", "link privaren://classroom\nframes 60\nscreen\nlink privaren://classroom/" + stu.Id + "\nframes 90\nscreen");
        Assert.Equal("ClassroomMenuPage", Top(screens[0]));
        Assert.Contains("    shows: \"stu\"", screens[0]);
        Assert.Equal("StudentSyllabusMenuPage", Top(screens[1]));
        Assert.Contains("    shows: \"stu\"", screens[1]);
        NoException();
    }
}
