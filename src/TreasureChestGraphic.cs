using UnityEngine;

/// <summary>
/// The chest's look in the slot machine dialog; curves maps the spin's elapsed share of time to its
/// share of distance (set in the inspector; by default it eases in and out).
/// </summary>
public class TreasureChestGraphic : MonoBehaviour
{
    public AnimationCurve curves = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 0.1f), new Keyframe(0.8f, 0.9f), new Keyframe(1f, 1f));
}
