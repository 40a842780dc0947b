using UnityEngine;

/// <summary>An axis-aligned rectangle in world space: its bottom-left corner, width and height.</summary>
public class Rectangle
{
    public Vector2 bottomLeft;
    public float width;
    public float height;

    public Rectangle(Vector2 bottomLeft, float width, float height)
    {
        this.bottomLeft = bottomLeft;
        this.width = width;
        this.height = height;
    }

    /// <summary>True when the point lies inside or on the border.</summary>
    public bool Contain(Vector2 p)
    {
        return p.x >= bottomLeft.x && p.x <= bottomLeft.x + width && p.y >= bottomLeft.y && p.y <= bottomLeft.y + height;
    }

    /// <summary>True when the two share area; with touching, sharing only a border counts too.</summary>
    public bool Overlap(Rectangle other, bool touching)
    {
        float left = Mathf.Max(bottomLeft.x, other.bottomLeft.x);
        float right = Mathf.Min(bottomLeft.x + width, other.bottomLeft.x + other.width);
        float bottom = Mathf.Max(bottomLeft.y, other.bottomLeft.y);
        float top = Mathf.Min(bottomLeft.y + height, other.bottomLeft.y + other.height);
        return touching ? left <= right && bottom <= top : left < right && bottom < top;
    }
}
