using UnityEngine;
using AssemblyCSharp.GarnoVik;
using AssemblyCSharp;

/// <summary>
/// Declares no members, so instances carry no state.
/// </summary>
public class PreComputedBuildingTargets
{
}
