/*
 * Builds display strings for a building from its model and from text-table rows looked up by Name,
 * using the EN column. Numeric values replace the "<number>" placeholder.
 */
using UnityEngine;
using System.Text;

public class BuildingInformation {

	protected const string NUMBER_KEY_WORD = "<number>";
	protected const string RESOURCE_KEY_WORD = "<resource>";

	
	protected Building building;

	public BuildingInformation (Building building)
	{
		this.building = building;
	}
	
	public string getName(){
		return building.buildingModel.Name;
	}
	public string getLevel(){
		return building.buildingModel.Level.ToString();
	}
	
	
	public string getDescription(){
		return BaseModel<TextModel>.findByProperty("Name", building.buildingModel.InfoTID, 1).EN;
	}
	
	public string getHitPoints(){
		string hitPointsStr = BaseModel<TextModel>.findByProperty("Name", "TID_HIT_POINTS", 1).EN;
		StringBuilder sb = new StringBuilder();
		int maxHp = building.buildingModel.Hitpoints;
		// Maximum hit points fill both sides of the slash. For example, 500 becomes "500/500".
		sb.Append(maxHp).Append("/").Append(maxHp);
		hitPointsStr = hitPointsStr.Replace(NUMBER_KEY_WORD, sb.ToString());
		return hitPointsStr;
	
	}

}
