using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the battle map's visual effects by name: each is an object made from the prefab
/// "items/effects/&lt;name&gt;", put at a world position, turned by an angle, and removed when its
/// time is over (an effect given no duration plays for DEFAULT_DURATION seconds).
/// </summary>
public class EffectManager
{
    public const float DEFAULT_DURATION = 1f;
    private const string EFFECTS_FOLDER = "items/effects/";

    private BattleMap world;
    private List<Effect> effects = new List<Effect>();

    public EffectManager(BattleMap world)
    {
        this.world = world;
    }

    /// <summary>
    /// Starts an effect at (posX, posY), turned angle degrees. damageRadius is the radius of the
    /// area it shows, drawn as a debug circle.
    /// </summary>
    public Effect addEffectAndPlay(string effectName, float duration, float posX, float posY, float damageRadius, float angle)
    {
        GameObject go = Object.Instantiate(Resources.Load<GameObject>(EFFECTS_FOLDER + effectName));
        go.name = effectName;
        go.transform.SetParent(world.transform);
        CSTransform.setPosition(go.transform, new Vector2(posX, posY));
        CSTransform.setRotationZ(go.transform, angle);
        Effect effect = go.GetComponent<Effect>();
        if (effect == null)
        {
            effect = go.AddComponent<Effect>();
        }
        effect.init(this, effectName, duration > 0f ? duration : DEFAULT_DURATION);
        effects.Add(effect);
        if (damageRadius > 0f)
        {
            DebugUtils.drawCircle(new Vector2(posX, posY), damageRadius * TileUtils.convertCellInUnitDist(1, 1).x, Color.red, 16, duration > 0f ? duration : DEFAULT_DURATION, false, true);
        }
        return effect;
    }

    /// <summary>Removes an effect after delay seconds (at once for 0). A null effect is ignored.</summary>
    public void removeEffect(Effect effect, float delay = 0f)
    {
        if (effect == null)
        {
            return;
        }
        if (delay > 0f)
        {
            effect.setLifeLeft(delay);
            return;
        }
        effects.Remove(effect);
        Object.Destroy(effect.gameObject);
    }

    /// <summary>Removes every effect of a name.</summary>
    public void removeEffectByName(string effectName)
    {
        for (int i = effects.Count - 1; i >= 0; i--)
        {
            if (effects[i] != null && effects[i].effectName == effectName)
            {
                removeEffect(effects[i]);
            }
        }
    }

    public void clearEffects()
    {
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i] != null)
            {
                Object.Destroy(effects[i].gameObject);
            }
        }
        effects.Clear();
    }
}
