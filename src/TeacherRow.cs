using System;
using System.Collections.Generic;
using UnityEngine;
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

	private TeacherInfo teacher;

	public void Init(TeacherInfo teacher)
	{
		this.teacher = teacher;
		Name.text = teacher.Name;
		if (teacher.Instruments != null)
		{
			// Instruments are joined with tabs; a null list leaves the label empty.
			Instruments.text = string.Join("\t", System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<Instrument, string>(teacher.Instruments, delegate(Instrument i)
		{
			return i.ToString();
		})));
		}
		else
		{
			Instruments.text = string.Empty;
		}
		// A non-null Pending means an outstanding invitation, so accept and refuse are shown;
		// otherwise the teacher is active and only revoke is offered.
		if (teacher.Pending != null)
		{
			Pending.text = "Pending invitation: " + string.Join(", ", System.Linq.Enumerable.ToArray<string>(System.Linq.Enumerable.Select<Instrument, string>(teacher.Pending.Keys, delegate(Instrument i)
		{
			return i.ToString().ToLower();
		})));
			RefuseButton.SetActive(value: true);
			AcceptButton.SetActive(value: true);
			RevokeButton.SetActive(value: false);
		}
		else
		{
			Pending.text = "Active teacher";
			Pending.color = Instruments.color;
			RefuseButton.SetActive(value: false);
			AcceptButton.SetActive(value: false);
			RevokeButton.SetActive(value: true);
		}
		if (!string.IsNullOrEmpty(teacher.Avatar))
		{
			AvatarLoadHelper.LoadTexture(teacher.Avatar, SetPortrait);
		}
	}

	public void OnClickAccept()
	{
		if (teacher.Pending != null)
		{
			// Pending maps each instrument to its own invitation value, so one accept call is made
			// per instrument.
			foreach (KeyValuePair<Instrument, string> item in teacher.Pending)
			{
				TeachersManager.Instance.AcceptInvite(item.Value);
			}
		}
	}

	public void OnClickRefuse()
	{
		if (teacher.Pending != null)
		{
			foreach (KeyValuePair<Instrument, string> item in teacher.Pending)
			{
				TeachersManager.Instance.RefuseInvite(item.Value);
			}
		}
	}

	public void OnClickRevoke()
	{
		TeachersManager.Instance.RevokeTeacher(teacher);
	}

	private void SetPortrait(Texture2D image)
	{
		// The texture arrives later, and RefreshUI may have destroyed this row by then.
		if (!(this == null) && image != null)
		{
			Portrait.texture = image;
		}
	}
}
