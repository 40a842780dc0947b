/*
 * Checks that PrefabPool hands out active instances parented to its container, keeps a freed
 * object inactive for reuse, and destroys any object freed beyond its maximum of one.
 */
using UnityEngine;
using Xunit;

public class PrefabPoolTests : TestWorld
{
    [Fact]
    public void FreedObjectsAreReusedUpToTheMaximumThenDestroyed()
    {
        var container = new GameObject("Pool").transform;
        // The initial and maximum sizes are both 1, so the one object made up front leaves the
        // pool with an object available and full at the same time.
        var pool = new PrefabPool(Resources.Load<GameObject>("items/units/Unit"), 1, 1, container);
        Assert.True(pool.hasAvaliableObjects());
        Assert.True(pool.isFull());

        GameObject a = pool.newObject();
        Assert.True(a.activeSelf);
        GameObject b = pool.newObject();
        Assert.NotSame(a, b);
        Assert.Same(container, b.transform.parent);

        pool.free(a);
        Assert.False(a.activeSelf);
        pool.free(b);
        PlayerLoop.RunFrame();
        // Unity's overloaded == reports a destroyed object as null. The destruction is only
        // visible after a frame has run.
        Assert.True(b == null);
        Assert.Same(a, pool.newObject());
    }
}
