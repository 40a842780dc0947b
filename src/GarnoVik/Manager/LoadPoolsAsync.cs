using System.Collections.Generic;
using UnityEngine;

namespace GarnoVik.Manager
{
    /// <summary>
    /// Fills object pools over the frames after they are made (PoolSystem hands each new pool here), so
    /// making their objects does not stall one frame: one pool at a time, a few objects a frame, until the
    /// pool has the objects asked for or is full.
    /// </summary>
    public class LoadPoolsAsync : Singleton<LoadPoolsAsync>
    {
        private class PoolToFill
        {
            public PrefabPool pool;
            public int objsLeft;
            public int objsPerFrame;
        }

        private readonly Queue<PoolToFill> pools = new Queue<PoolToFill>();

        /// <summary>Adds numObjs objects to pool, objsPerFrame a frame (at least one).</summary>
        public void addPool(PrefabPool pool, int numObjs, int objsPerFrame)
        {
            pools.Enqueue(new PoolToFill { pool = pool, objsLeft = numObjs, objsPerFrame = Mathf.Max(1, objsPerFrame) });
        }

        void Update()
        {
            if (pools.Count == 0)
            {
                return;
            }
            PoolToFill toFill = pools.Peek();
            for (int i = 0; i < toFill.objsPerFrame && toFill.objsLeft > 0 && !toFill.pool.isFull(); i++)
            {
                toFill.pool.add(1);
                toFill.objsLeft--;
            }
            if (toFill.objsLeft <= 0 || toFill.pool.isFull())
            {
                pools.Dequeue();
            }
        }
    }
}
