/*
 * Saves and loads game state as JSON by handing the work to GameStateVP400, and lets other code
 * subscribe to events for each loading stage. Each data method builds a new GameStateVP400 around
 * this manager and passes its arguments straight through, so this class keeps no state between
 * calls. The on... methods raise the matching events, and passing this to GameStateVP400 gives it
 * access to those methods.
 */
using UnityEngine;
using SimpleJSON;

public class JSONManager : Singleton<JSONManager>
{
    public void loadPlayerGameState(JSONNode gameState)
    {
        new GameStateVP400(this).loadPlayerGameState(gameState);
    }

    public JSONNode getPlayerGameState(Player player)
    {
        return new GameStateVP400(this).getPlayerGameState(player);
    }

    /// <summary>
    /// The index and count are passed through unchanged, together with BigMap.instance, which is
    /// the map object this call works on.
    /// </summary>
    public void loadBigMapNodes(JSONNode bigMapCellState, int startIndx, int count)
    {
        new GameStateVP400(this).loadBigMapNodesState(bigMapCellState, startIndx, count, BigMap.instance);
    }

    public JSONNode getBigMapCellIDState(int cellID)
    {
        return new GameStateVP400(this).getBigMapCellIDState(cellID);
    }

    #region EVENTS
    /// <summary>
    /// Every event below uses this signature with no parameters, so handlers receive no data and
    /// must read any state they need themselves.
    /// </summary>
    public delegate void Loading();
    public event Loading OnMapStartLoading;
    public event Loading OnMapWasLoaded;
    public event Loading OnBuildingsStartLoading;
    public event Loading OnBuildingsWereLoaded;
    public event Loading OnEnvStartLoading;
    public event Loading OnEnvWereLoaded;
    public event Loading OnDefUnitsStartLoading;
    public event Loading OnDefUnitsWereLoaded;
    public event Loading OnSupportUnitsStartLoading;
    public event Loading OnSupportUnitsWereLoaded;
    public event Loading OnPlayerInfoWasLoaded;
    public event Loading OnReplaysWereLoaded;
    public event Loading OnHeroEquipmentStartLoading;
    public event Loading OnHeroEquipmentWereLoaded;

    /// <summary>
    /// Each raise method checks for null first because invoking an event with no subscribers would
    /// throw a NullReferenceException; when there are subscribers, their handlers run synchronously
    /// on the caller's thread.
    /// </summary>
    public void onMapStartLoading()
    {
        if (OnMapStartLoading != null) { OnMapStartLoading(); }
    }
    public void onMapWasLoaded()
    {
        if (OnMapWasLoaded != null) { OnMapWasLoaded(); }
    }
    public void onBuildingsStartLoading()
    {
        if (OnBuildingsStartLoading != null) { OnBuildingsStartLoading(); }
    }
    public void onBuildingsWereLoaded()
    {
        if (OnBuildingsWereLoaded != null) { OnBuildingsWereLoaded(); }
    }
    public void onEnvStartLoading()
    {
        if (OnEnvStartLoading != null) { OnEnvStartLoading(); }
    }
    public void onEnvWereLoaded()
    {
        if (OnEnvWereLoaded != null) { OnEnvWereLoaded(); }
    }
    public void onDefUnitsStartLoading()
    {
        if (OnDefUnitsStartLoading != null) { OnDefUnitsStartLoading(); }
    }
    public void onDefUnitsWereLoaded()
    {
        if (OnDefUnitsWereLoaded != null) { OnDefUnitsWereLoaded(); }
    }
    public void onSupportUnitsStartLoading()
    {
        if (OnSupportUnitsStartLoading != null) { OnSupportUnitsStartLoading(); }
    }
    public void onSupportUnitsWereLoaded()
    {
        if (OnSupportUnitsWereLoaded != null) { OnSupportUnitsWereLoaded(); }
    }
    public void onHeroEquipmentStartLoading()
    {
        if (OnHeroEquipmentStartLoading != null) { OnHeroEquipmentStartLoading(); }
    }
    public void onHeroEquipmentWereLoaded()
    {
        if (OnHeroEquipmentWereLoaded != null) { OnHeroEquipmentWereLoaded(); }
    }

    /// <summary>
    /// Unlike the pairs above, player info and replays have only a completion event and no start
    /// event.
    /// </summary>
    public void onPlayerInfoWasLoaded()
    {
        if (OnPlayerInfoWasLoaded != null) { OnPlayerInfoWasLoaded(); }
    }
    public void onReplaysWereLoaded()
    {
        if (OnReplaysWereLoaded != null) { OnReplaysWereLoaded(); }
    }
    #endregion
}
