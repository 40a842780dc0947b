/*
 * Shows the main player's level in a child text, rewriting it every 0.1 s from the player info
 * cached in Start. Polling stops on destroy, except during a reload or quit.
 */
using UnityEngine;


using TMPro;

using GarnoVik.Loading;

//PowerLevelCounter
public class PowerLevelCounter : MonoBehaviour
{
    private TextMeshProUGUI _text2;

    private Player.PlayerInfo _playerInfo;

    private void Start()
    {
        _text2 = transform.Find("Text2/Text").GetComponent<TextMeshProUGUI>();

        _playerInfo = Singleton<DataPersistent>.Instance.getMainPlayer().getPlayerInfo();

        InvokeRepeating("updateData", 0.1f, 0.1f);
    }

    private void updateData()
    {
        _text2.text = _playerInfo.getPlayerLevel().ToString();
    }

    private void OnDestroy()
    {
        if (StartGameFlow.reLoading || GameApplication.quitting)
        {
            return;
        }
        CancelInvoke("updateData");
    }
}
