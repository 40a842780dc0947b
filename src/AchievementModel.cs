/*
 * Declares a data record for one achievement that holds only public fields and no logic, and is
 * marked serializable so Unity and .NET serializers can read and write those fields.
 */
using System;
using UnityEngine;

[System.Serializable]
public class AchievementModel : BaseModel<AchievementModel>
{
    public string Name;
    public string TitleTID;
    public string TaskDetailsTID;
    public bool IsRecommended;
    public string Action;
    public int ActionCount;
    public string ActionData;
    public int ActionTarget;
    public string PreRequisite;
    public int LevelRequired;
    public int Priority;
    public int GemsReward;
    public int AchievementPoints;
    public string IconSWF;
    public string IconExportName;
    public string AndroidID;
}
