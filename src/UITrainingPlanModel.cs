/*
 * Holds the training plan page's data: overview text plus named skills with normalized values.
 */
using System.Collections.Generic;
using Privaren.Models;

public class UITrainingPlanModel : ApiModel
{
    public string TrainingPlanOverview { get; set; }
    public List<SkillModel> UserSkills { get; set; }
}

public class SkillModel
{
    public string SkillName { get; set; }
    public float NormalizedValue { get; set; }
}
