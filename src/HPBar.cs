using UnityEngine;

/// <summary>
/// The hit-point bar over an entity (the "HPBar" object). Each frame it scales its "Bar" child in x
/// to the share of hit points the entity has left of its model's.
/// </summary>
public class HPBar : MonoBehaviour
{
    private static readonly Color DEFAULT_COLOR = Color.green;

    private BattleMapGameEntity owner;
    private Transform bar;

    /// <summary>Shows the bar for an entity, full and in its normal colour.</summary>
    public void reset(BattleMapGameEntity owner)
    {
        this.owner = owner;
        bar = transform.Search("Bar");
        setColor(DEFAULT_COLOR);
        setFill(1f);
        show();
    }

    public void finalize()
    {
        owner = null;
        hide();
    }

    public void show()
    {
        gameObject.SetActive(true);
    }

    public void hide()
    {
        gameObject.SetActive(false);
    }

    public void setColor(Color color)
    {
        SpriteRenderer sr = bar != null ? bar.GetComponent<SpriteRenderer>() : null;
        if (sr != null)
        {
            sr.color = color;
        }
    }

    void LateUpdate()
    {
        if (owner == null)
        {
            return;
        }
        int maxHitPoints = owner.getCommonModel().getHitPoints();
        setFill(maxHitPoints > 0 ? Mathf.Clamp01((float)owner.hitPoints / maxHitPoints) : 0f);
    }

    private void setFill(float share)
    {
        if (bar != null)
        {
            Vector3 s = bar.localScale;
            bar.localScale = new Vector3(share, s.y, s.z);
        }
    }
}
