/*
 * A top menu page that exposes the assignment list view to its rows.
 */
using UnityEngine;
using UniRx;

public class AssignmentsMenuPage : TopMenuPage<AssignmentsMenuPage>
{
	public AssignmentListView AssignmentsListView;
}
