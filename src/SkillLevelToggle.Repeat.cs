/*
 * Closes RoundToggle over SkillLevel so it can be attached as a concrete component.
 */
using UnityEngine;

public class SkillLevelToggle : RoundToggle<SkillLevel>
{
}
