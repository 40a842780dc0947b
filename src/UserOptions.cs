using UnityEngine;

/// <summary>
/// Debug display and path smoothing switches, held in one shared instance. Fields without an
/// initializer start false.
/// </summary>
public class UserOptions : Singleton< UserOptions >
{
    
	//when set to true the robot's path to its target is drawn
	public bool bShowPathOfSelectedBot =  true;
  
  //when true any opponents this bot can 'see' are highlighted
	public bool bShowOpponentsSensedBySelectedBot =  true;

  //when true the path of all the available search targets is drawn
	public bool bShowGoalsOfSelectedBot =  true;

  //when true the individual appraisals of each goal are written on screen
	public bool bShowGoalAppraisals =  true;
  
	//when true a simple smoothing algorithm is used to smooth the path returned
	//from the path planner
	public bool bSmoothPathsQuick =  true;

	//when true a more sophisticated but computationally more expensive smoothing
	//algorithm is used to smooth the path
	public bool bSmoothPathsPrecise;
  
	//displays health bars above each bot
	public bool bShowBotHealth =  true;
  
  //when true displays the numbers representing each bot above their health bar
  public bool bShowBotIDs;

  //displays the player's score at the top of the window
  public bool bShowScore;

  //when true draws the navgraph
  public bool bShowGraph;

  //Cluster base editor draws text representing the node indices
  public bool bShowNodeIndices;
	
	//shows a small red circle above the bot's current target
	public bool bShowTargetOfSelectedBot;
	
  //when true only bots within the target's FOV are rendered
  public bool bOnlyShowBotsInTargetsFOV;
	
	//if true the individual scores for each weapon are drawn
	public bool bShowWeaponAppraisals;

	/// <summary>
	/// Empty constructor; the defaults come from the field initializers.
	/// </summary>
	public UserOptions()
	{
	}
}
