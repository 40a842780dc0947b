/// <summary>The kinds of goal a unit's brain pursues (Goal.getType).</summary>
public enum GoalType
{
    goal_think,
    goal_wait,
    goal_move_to_cell,
    goal_move_close_to_target,
    goal_follow_path_checking_to_attack,
    goal_attack_target,
    goal_move_inside_army_camp
}
