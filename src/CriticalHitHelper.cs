using UnityEngine;

/** Helper for crit attack **/
public class CriticalHitHelper
{
	/** Update the damage taking into account if an attack is critical in terms of probabilities **/
	public static bool tryCriticalHit(int criticalHitProb, float criticalHitMult, ref int damage)
	{
		// The roll plus one gives 1..100 if the helper returns 0..99, so a probability of 25 hits
		// on 25 of 100 values; 0 never crits and 100 or more always does.
		if(Utils.genNextDeterministicRandNum(100) + 1 <= criticalHitProb) {
			// Multiplier is extra damage, e.g. 40 damage with 0.5 becomes 40 + 20 = 60; the
			// fraction is truncated.
			damage = damage + (int) (damage * criticalHitMult);
			return true;
		}
		return false;
	}
}
