using UnityEngine;

/// <summary>
/// A visual effect on the battle map (the effect object, made by EffectManager): its image plays
/// for its life in seconds and then the manager removes it.
/// </summary>
public class Effect : MonoBehaviour
{
    public string effectName;
    private EffectManager manager;
    private float lifeLeft;

    public void init(EffectManager manager, string effectName, float life)
    {
        this.manager = manager;
        this.effectName = effectName;
        lifeLeft = life;
    }

    /// <summary>The effect's image (the sprite of its object).</summary>
    public SpriteRenderer getEffectImage()
    {
        return GetComponent<SpriteRenderer>();
    }

    /// <summary>Ends the effect after seconds more (at once for 0 or less).</summary>
    public void setLifeLeft(float seconds)
    {
        lifeLeft = seconds;
    }

    void Update()
    {
        lifeLeft -= Time.deltaTime;
        if (lifeLeft <= 0f && manager != null)
        {
            manager.removeEffect(this);
        }
    }
}
