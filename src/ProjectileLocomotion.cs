/// <summary>
/// Base for projectile movement: subclasses set duration and advance elapsed in update, and isDone
/// turns true once elapsed reaches duration.
/// </summary>
public abstract class ProjectileLocomotion
{
    public float duration;
    public float elapsed;
    public Projectile proj;

    public abstract void update(float dt);

    public ProjectileLocomotion(Projectile proj)
    {
        this.proj = proj;
    }

    public bool isDone()
    {
        return elapsed >= duration;
    }

}
