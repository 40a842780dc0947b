/*
 * Sends the game's analytics events through Unity Analytics. Each public method fixes an event
 * name and pairs its arguments with parameter names. The shared send turns that flat name-value
 * list into the dictionary CustomEvent takes. The tutorial methods send no parameters.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

/// <summary>
/// The game's analytics events: each one is sent as a custom event with its named values.
/// </summary>
public static class CustomEventsSystem
{
    public static void sendEvent_end_battle(int percentageDestroyed, string nodeType, int attackerLevel, int unitSent, int manaUsed, int goldStolen, int foodStolen)
    {
        send("end_battle", "percentage_destroyed", percentageDestroyed, "node_type", nodeType, "attacker_level", attackerLevel,
            "unit_sent", unitSent, "mana_used", manaUsed, "gold_stolen", goldStolen, "food_stolen", foodStolen);
    }

    public static void sendEvent_player_reach_level(int level)
    {
        send("player_reach_level", "level", level);
    }

    public static void sendEvent_tutorial_step02_goToMap() { send("tutorial_step02_goToMap"); }
    public static void sendEvent_tutorial_step03_goVillage() { send("tutorial_step03_goVillage"); }
    public static void sendEvent_tutorial_step04_trainArmy() { send("tutorial_step04_trainArmy"); }
    public static void sendEvent_tutorial_step05_buildTower() { send("tutorial_step05_buildTower"); }
    public static void sendEvent_tutorial_step06_playerName() { send("tutorial_step06_playerName"); }
    public static void sendEvent_tutorial_step07_achievement() { send("tutorial_step07_achievement"); }

    /// <summary>namesAndValues: name, value, name, value ...</summary>
    private static void send(string eventName, params object[] namesAndValues)
    {
        Dictionary<string, object> data = new Dictionary<string, object>();
        // Reads the list in pairs. An odd trailing name is dropped, and a repeated name keeps its
        // last value: send("x", "level", 5) gives {level: 5}. Names must be strings or the cast
        // throws.
        for (int i = 0; i + 1 < namesAndValues.Length; i += 2)
            data[(string)namesAndValues[i]] = namesAndValues[i + 1];
        Analytics.CustomEvent(eventName, data);
    }
}
