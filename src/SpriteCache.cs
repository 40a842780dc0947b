/// <summary>
/// Holds the one instance of a sprite cache class T, made on first use.
/// </summary>
public class SpriteCache<T> where T : SpriteCache<T>, new()
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
                instance = new T();
            return instance;
        }
    }
}
