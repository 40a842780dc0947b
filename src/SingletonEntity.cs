/// <summary>
/// Singleton of a game-wide entity (e.g. GlobalTimePlanner). It is a Singleton: a component type
/// lives on its own GameObject, so the player loop runs its Update once a frame.
/// </summary>
public class SingletonEntity<T> : Singleton<T> where T : class
{
}
