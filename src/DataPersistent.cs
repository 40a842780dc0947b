using System;

/// <summary>
/// Holds the players the game has loaded: the main player (the village's owner) and the other
/// player (the one scouted, attacked or replayed). The battle map shows one of them, as chosen by
/// updatePlayerOfTheBattleMap; the choice is kept, so a player set after it is still the one shown.
/// </summary>
public class DataPersistent : Singleton<DataPersistent>
{
    /// <summary>Raised by setPlayer with the player and whether it is the main player.</summary>
    public event Action<Player, bool> OnPlayerWasLoaded;

    private Player mainPlayer;
    private Player otherPlayer;
    private bool battleMapShowsMainPlayer = true;

    public Player getMainPlayer()
    {
        return mainPlayer;
    }

    public Player getPlayerOfTheBattleMap()
    {
        return battleMapShowsMainPlayer ? mainPlayer : otherPlayer;
    }

    public void setPlayer(Player player, bool isMainPlayer)
    {
        if (isMainPlayer)
            mainPlayer = player;
        else
            otherPlayer = player;
        if (OnPlayerWasLoaded != null)
            OnPlayerWasLoaded(player, isMainPlayer);
    }

    public void updatePlayerOfTheBattleMap(bool isMainPlayer)
    {
        battleMapShowsMainPlayer = isMainPlayer;
    }
}
