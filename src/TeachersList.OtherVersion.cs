/*
 * Lists the user's teachers as rows. TeachersList rebuilds the rows when it is enabled and
 * whenever TeachersManager raises its update event: it destroys the old rows, creates one
 * TeacherRow per teacher and hides itself when there are none. Each TeacherRow fills its labels
 * from one teacher, shows accept and refuse buttons for a pending invitation or a revoke button
 * for an active teacher, and passes clicks on to TeachersManager.
 */
using UnityEngine;
using System.Linq;

using UnityEngine.UI;

public class TeacherRow : MonoBehaviour
{
    public RawImage Portrait;
    public Text Name;
    public Text Instruments;
    public Text Pending;

    public GameObject RefuseButton;
    public GameObject AcceptButton;
    public GameObject RevokeButton;

    private Teacher teacher;
    public void Init(Teacher teacher)
    {
        this.teacher = teacher;
        this.Name.text = teacher.Name;
        if (teacher.Instruments != null)
        {
            // Instruments are joined with tab characters into one label.
            this.Instruments.text = string.Join("\t", teacher.Instruments.Select(x => x.ToString()).ToArray());
        }
        else
        {
            this.Instruments.text = string.Empty;
        }
        if (teacher.Pending != null)
        {
            // Each pending key is shown lowercased and comma-separated; the matching values are
            // what accept and refuse send to the manager.
            this.Pending.text = "Pending invitation: " + string.Join(", ", teacher.Pending.Keys.Select(x => x.ToString().ToLower()).ToArray());
            this.RefuseButton.SetActive(true);
            this.AcceptButton.SetActive(true);
            this.RevokeButton.SetActive(false);
        }
        else
        {
            this.Pending.text = "Active teacher";
            // An active teacher's status label takes the same colour as the instruments text.
            this.Pending.color = this.Instruments.color;
            this.RefuseButton.SetActive(false);
            this.AcceptButton.SetActive(false);
            this.RevokeButton.SetActive(true);
        }

        if (!string.IsNullOrEmpty(teacher.Avatar))
        {
            // The portrait loads asynchronously and arrives through SetPortrait.
            TextureLoader.Load(teacher.Avatar, this.SetPortrait);
        }
    }

    public void OnClickAccept()
    {
        if (this.teacher.Pending != null)
        {
            // Accept and refuse act on every pending invitation of this teacher, not just one.
            foreach (var kv in this.teacher.Pending)
            {
                TeachersManager.Instance.AcceptInvite(kv.Value);
            }
        }
    }

    public void OnClickRefuse()
    {
        if (this.teacher.Pending != null)
        {
            foreach (var kv in this.teacher.Pending)
            {
                TeachersManager.Instance.RefuseInvite(kv.Value);
            }
        }
    }

    public void OnClickRevoke()
    {
        TeachersManager.Instance.RevokeTeacher(this.teacher);
    }

    private void SetPortrait(Texture2D teacherImage)
    {
        // Unity's overloaded equality makes a destroyed row compare equal to null, so a texture
        // arriving after RefreshUI destroyed this row is ignored.
        if (this == null)
        {
            return;
        }
        if (teacherImage != null)
        {
            this.Portrait.texture = teacherImage;
        }
    }
}

public class TeachersList : MonoBehaviour
{
    public GameObject ExpandedContent;
    public TeacherRow TeacherRowPrefab;
    public NotificationCircle NotificationCircle;

    private void Awake()
    {
        // Subscribing in Awake rather than OnEnable keeps updates coming while this object is
        // inactive, so an update can turn the list back on after RefreshUI hid it.
        TeachersManager.Instance.TeachersUpdatedEvent += RefreshUI;
    }

    private void OnEnable()
    {
        this.RefreshUI();
    }

    private void OnDestroy()
    {
        // The manager may already be gone during teardown, so unsubscribing is skipped then.
        if (TeachersManager.Instance != null)
        {
            TeachersManager.Instance.TeachersUpdatedEvent -= RefreshUI;
        }
    }

    private void RefreshUI()
    {
        this.NotificationCircle.Count = TeachersManager.Instance.PendingInvitations;
        foreach (Transform child in this.ExpandedContent.transform)
        {
            // Destroy is deferred to the end of the frame, so removing children while walking the
            // transform does not disturb the loop.
            Destroy(child.gameObject);
        }
        var teachers = !TeachersManager.Instance.NoTeachers;
        if (teachers)
        {
            foreach (var teacher in TeachersManager.Instance.Teachers)
            {
                var instance = ExpandedContent.InstantiateAndPrepare(this.TeacherRowPrefab);
                instance.Init(teacher);

            }
        }
        // The list is shown only when there is at least one teacher.
        this.gameObject.SetActive(teachers);
    }

}
