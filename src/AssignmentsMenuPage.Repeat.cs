/*
 * Gives the singleton assignments page its list view, which rows use.
 */
using UnityEngine;

public partial class AssignmentsMenuPage :
    // singleton menu page
    TopMenuPage<AssignmentsMenuPage> 
{
    public AssignmentListView AssignmentsListView;
}
