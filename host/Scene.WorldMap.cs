// The world map's part of the scene: the map itself (BigMap: its graph's nodes, the moves and the node options are made
// under it) and the teleport button of the world map's HUD.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scene
{
    static partial void BuildWorldMap()
    {
        Make("BigMap", typeof(BigMap));
        var teleport = Make("TeleportButton", typeof(GUITeleportButton), c =>
        {
            var t = c.GetComponent<GUITeleportButton>();
            t._activeScenes = new List<EScene> { EScene.BigMap };
            t._duration = 0.5f;
            t._distance = 0.2f;
        }, GameObject.Find("GUIManager").transform);
        teleport.GetComponent<Button>().onClick.AddListener(teleport.GetComponent<GUITeleportButton>().onClick);
        teleport.SetActive(false);
    }
}
