using UnityEngine;

/// <summary>
/// Base of the game's entities: an id that telegrams are addressed to, the handler that the
/// MessageDispatcher delivers them to, and the entity's transform.
/// </summary>
public abstract class BaseGameEntity : MonoBehaviour
{
    protected int id;
    public Transform myTransform;

    protected virtual void Awake()
    {
        myTransform = transform;
    }

    public int getID()
    {
        return id;
    }

    /// <summary>True when the entity used the telegram.</summary>
    public virtual bool handleMessage(Telegram msg)
    {
        return false;
    }

    public void setPos(Vector2 pos)
    {
        setPos(pos.x, pos.y);
    }

    /// <summary>Moves the entity in the map's plane; its depth (z) stays.</summary>
    public void setPos(float x, float y)
    {
        myTransform.position = new Vector3(x, y, myTransform.position.z);
    }
}
