using Cocos2D;
using UnityEngine;

/// <summary>
/// Controls the SpriteRenderer of its GameObject (a selection ring, a range, a target cross...):
/// shows or hides it, and fades or blinks it with Cocos2D actions.
/// </summary>
public class GenericSpriteRendererCtrl : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;

    private SpriteRenderer getRenderer()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        return spriteRenderer;
    }

    public void setVisible(bool visible)
    {
        SpriteRenderer sr = getRenderer();
        if (sr != null)
        {
            sr.enabled = visible;
        }
    }

    /// <summary>Changes the sprite's alpha to alpha over time seconds.</summary>
    public void fadeTo(float time, float alpha)
    {
        SpriteRenderer sr = getRenderer();
        if (sr != null)
        {
            CCActionManager.Instance.AddAction(new CCFadeTo(time, alpha), sr);
        }
    }

    /// <summary>
    /// After delay seconds, blinks times times within duration seconds between maxAlpha and
    /// minAlpha, then hides the sprite if hideAtEnd is set.
    /// </summary>
    public void blinkBy(float delay, float duration, int times, bool hideAtEnd, float minAlpha, float maxAlpha)
    {
        SpriteRenderer sr = getRenderer();
        if (sr == null || times <= 0)
        {
            return;
        }
        float half = duration / (2 * times);
        CCFiniteTimeAction[] steps = new CCFiniteTimeAction[2 + 2 * times];
        steps[0] = new CCDelayTime(delay);
        for (int i = 0; i < times; i++)
        {
            steps[1 + 2 * i] = new CCFadeTo(half, minAlpha);
            steps[2 + 2 * i] = new CCFadeTo(half, maxAlpha);
        }
        steps[steps.Length - 1] = new CCCallFunc(() => { if (hideAtEnd) setVisible(false); });
        CCActionManager.Instance.AddAction(new CCSequence(steps), sr);
    }

    public void removeAllActions()
    {
        SpriteRenderer sr = getRenderer();
        if (sr != null)
        {
            CCActionManager.Instance.RemoveAllActionsFromTarget(sr);
        }
    }
}
