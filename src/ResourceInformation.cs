/*
 * Adds storage and production texts for resource buildings on top of the base building texts. The
 * building must be a BuildingResource, or the cast in getResourceStorageCapacity throws an
 * InvalidCastException.
 */
using UnityEngine;
using System.Text;

public class ResourceInformation : BuildingInformation {

    	public ResourceInformation (Building building) : base(building)
	{
	}
	
	public string getResourceStorageCapacity(){
		BuildingResource auxBuilding = (BuildingResource)building;
		string resourceStorageCapacityStr = BaseModel<TextModel>.findByProperty("Name", "TID_RESOURCE_STORAGE_CAPACITY", 1).EN;
		StringBuilder sb = new StringBuilder();
		int maxHp = building.buildingModel.ResourceMax;
		// Shows the collector's current amount over the model's ResourceMax, for example
		// "120/1000".
		sb.Append(auxBuilding.getCollector().getAmount()).Append("/").Append(maxHp);
		resourceStorageCapacityStr = resourceStorageCapacityStr.Replace(NUMBER_KEY_WORD, sb.ToString());
		return resourceStorageCapacityStr;
	}
	
	public string getProductionRate(){
		string productionRateStr = BaseModel<TextModel>.findByProperty("Name", "TID_PRODUCTION_RATE", 1).EN;
		StringBuilder sb = new StringBuilder();
		// The per-hour rate from the model is inserted unchanged into the text.
		int maxHp = building.buildingModel.ResourcePerHour;
		sb.Append(maxHp);
		productionRateStr = productionRateStr.Replace(NUMBER_KEY_WORD, sb.ToString());
		return productionRateStr;
	}
}
