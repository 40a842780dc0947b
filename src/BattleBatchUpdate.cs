using System.Collections.Generic;

/// <summary>
/// Runs, once a battle-map frame (BattleMap.Update), the systems that entities schedule instead of
/// updating themselves: the sensor memories (vision), then the targeting systems, then the
/// animators, then the steerings (units move). A system runs while its owner allows it (allowUpdate, set by the owner's update).
/// </summary>
public class BattleBatchUpdate
{
    private readonly SensorMemoryBBU sensorMemoryBBU = new SensorMemoryBBU();

    public SensorMemoryBBU getSensorMemoryBBU()
    {
        return sensorMemoryBBU;
    }

    public void update(float dt)
    {
        sensorMemoryBBU.update();
        TargetingSystem.updateScheduled();
        AnimatorSystem.updateScheduled(dt);
        SteeringBehavior2.updateScheduled(dt);
    }

    /// <summary>Forgets every scheduled system (the battle map is closed).</summary>
    public void clear()
    {
        sensorMemoryBBU.clear();
        TargetingSystem.clearScheduled();
        AnimatorSystem.clearScheduled();
        SteeringBehavior2.clearScheduled();
    }

    /// <summary>The sensor memories that see each frame: an active one whose owner allows it updates its vision.</summary>
    public class SensorMemoryBBU
    {
        private readonly List<SensorMemory> sensors = new List<SensorMemory>();

        public void register(SensorMemory sensor)
        {
            if (!sensors.Contains(sensor))
                sensors.Add(sensor);
        }

        public void unRegister(SensorMemory sensor)
        {
            sensors.Remove(sensor);
        }

        /// <summary>Backwards, so a sensor that unregisters while updating does not skip another.</summary>
        public void update()
        {
            for (int i = sensors.Count - 1; i >= 0; i--)
            {
                if (i < sensors.Count && sensors[i].allowUpdate && sensors[i].isActive())
                    sensors[i].updateVision();
            }
        }

        public void clear()
        {
            sensors.Clear();
        }
    }
}
