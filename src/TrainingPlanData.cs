/*
 * Plan page data: an overview paragraph plus named skill values plotted on its spider graph.
 */
using System.Collections.Generic;

public class PlanSkillData
{
    public string SkillName { get; set; }
    public float NormalizedValue { get; set; }
}

public class TrainingPlanData : ApiModel
{
    public string TrainingPlanOverview { get; set; }
    public List<PlanSkillData> UserSkills { get; set; }
}
