/*
 * Removes its own component as soon as init is called; gridPos is never read.
 */
using UnityEngine;

public class BuildingInitial : MonoBehaviour {
    public void init(Point gridPos) {
        Destroy(this);
    }
}
