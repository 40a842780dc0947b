/*
 * Keeps a list of buildings without duplicates. It finds the first building at which the running
 * total of available housing space reaches a requested amount. Every member is cast to
 * HousingSpaceHolder, so each must implement it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuildingGroup {
	private IList<Building> buildings;

	public BuildingGroup ()
	{
		buildings = new List<Building>();
	}
	public void addBuilding(Building b){
		if(!buildings.Contains(b)){
			buildings.Add(b);
		}
	}
	
	public void removeBuilding(Building b){
		buildings.Remove(b);
	}
	
	public IList<Building> getBuildings(){
		return buildings;
	}
	
	/// <summary>
	/// Returns the count, which is the index the next added building will take.
	/// </summary>
	public int getNextAvaliable(){
		return buildings.Count;
	}
	public bool canHoldHousingSpace(int hs){
		return indxOfFirstBuildingWithHS(hs) != -1;
	}

	public Building getBuildingCanHoldHS(int hs){
		int indx = indxOfFirstBuildingWithHS(hs);
		if(indx == -1){
			return null;
		}
		return buildings[indx];
	}
	
	/// <summary>
	/// For example, with available space 2, 3 and 5 and hs 4, the running sums are 2 then 5, so it
	/// returns 1. An empty list returns −1.
	/// </summary>
	private int indxOfFirstBuildingWithHS(int hs){
		int sum = 0;
		for(int i = 0; i < buildings.Count;++i){
			var auxBuilding = (HousingSpaceHolder)(object)buildings[i];
			sum += auxBuilding.getHousingSpaceAvaliable();
			if(sum >= hs){
				return i;
			}
		}
		return -1;
	}

    public void clear()
    {
        buildings.Clear();
    }

}
