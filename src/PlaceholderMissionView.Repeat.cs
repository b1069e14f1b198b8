/*
 * Mission row whose Populate does nothing, leaving the view as authored.
 */
using UnityEngine;

public class PlaceholderMissionView : MissionViewBase {
    protected override void Populate(bool animate) {
    }
}
