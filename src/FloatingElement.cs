using TMPro;
using UnityEngine;

/// <summary>
/// A number, text or image floating up over the battle map for its life time; then done, and BattleMap
/// gives it back to the pool of its type. A text shows on the child "Text".
/// </summary>
public class FloatingElement : MonoBehaviour
{
    /// <summary>World units a second the element rises.</summary>
    public float _speed = 1f;

    public FloatingElementType type;
    public bool done;

    private float remainingTime;

    public void init(FloatingElementInfo info)
    {
        type = info.type;
        done = false;
        remainingTime = info.lifeTime;
        transform.position = info.position;
        if (type != FloatingElementType.IMAGE)
        {
            transform.Find("Text").GetComponent<TextMeshPro>().text = info.text;
        }
    }

    /// <summary>Called each frame by BattleMap with the battle's dt.</summary>
    public void update(float dt)
    {
        transform.position += Vector3.up * (_speed * dt);
        remainingTime -= dt;
        if (remainingTime <= 0)
        {
            done = true;
        }
    }
}
