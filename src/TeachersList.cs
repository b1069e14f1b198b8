using UnityEngine;

public class TeachersList : MonoBehaviour
{
	public GameObject ExpandedContent;

	public TeacherRow TeacherRowPrefab;

	public NotificationCircle NotificationCircle;

	private void Awake()
	{
		// Subscribed in Awake rather than OnEnable because RefreshUI deactivates this object when
		// there are no teachers, and an update must still be able to show it again.
		TeachersManager.Instance.TeachersUpdatedEvent += RefreshUI;
	}

	private void OnEnable()
	{
		RefreshUI();
	}

	private void OnDestroy()
	{
		// The manager may already be destroyed during shutdown.
		if (!(TeachersManager.Instance == null))
		{
			TeachersManager.Instance.TeachersUpdatedEvent -= RefreshUI;
		}
	}

	private void RefreshUI()
	{
		NotificationCircle.Count = TeachersManager.Instance.PendingInvitations;
		// Rows are rebuilt from scratch on every refresh.
		foreach (Transform item in ExpandedContent.transform)
		{
			Object.Destroy(item.gameObject);
		}
		bool hasTeachers = !TeachersManager.Instance.NoTeachers;
		if (hasTeachers)
		{
			foreach (TeacherInfo teacher in TeachersManager.Instance.Teachers)
			{
				TeacherRow teacherRow = InstantiateExtensions.InstantiateAndPrepare(ExpandedContent, TeacherRowPrefab);
				teacherRow.Init(teacher);
			}
		}
		base.gameObject.SetActive(hasTeachers);
	}
}
