using PelriTor.Framework.TriggerSys;

/// <summary>
/// Progress of one achievement. currentStatus is compared against getTargetCount, e.g. 17 of 20.
/// </summary>
public class AchievementInfo
{

    public int currentStatus;//17/20, this one
    public AchievementModel model;//from Excel (use for name, image, action, and 20 of the previous sentence)

    public AchievementInfo(AchievementModel newModel)
    {
        model = newModel;
    }

    public bool isFinish()
    {
        return currentStatus >= getTargetCount();
    }

    /// <summary>
    /// Crown achievements use ActionTarget; all other actions use ActionCount.
    /// </summary>
    public int getTargetCount()// this is the important one
    {
        TAction action = AchievementSys.stringToEAchivemenetActions(model.Action);


        switch (action)
        {
            case TAction.ach_reach_crowns:
                return (int)model.ActionTarget;
            default:
                return (int)model.ActionCount;
        }
    }
}
