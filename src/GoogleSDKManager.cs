using UnityEngine;

/// <summary>
/// Signs the player in to the platform's game service (Social.localUser) when it wakes and, once
/// signed in, keeps the AchievementManager that reports the game's service achievements.
/// </summary>
public class GoogleSDKManager : Singleton<GoogleSDKManager>
{
	private bool _signInSuccessful;
	private AchievementManager _achievementMan;

	void Awake()
	{
		Social.localUser.Authenticate(onSignIn);
	}

	private void onSignIn(bool success)
	{
		_signInSuccessful = success;
		if (success && _achievementMan == null)
			_achievementMan = new AchievementManager();
	}

	public bool isSignInSuccessful()
	{
		return _signInSuccessful;
	}

	public AchievementManager getAchievementMan()
	{
		return _achievementMan;
	}

	/// <summary>Run by name (Invoke) while the main player is not loaded yet.</summary>
	public void checkAllAchievement()
	{
		if (_achievementMan != null)
			_achievementMan.checkAllAchievement();
	}
}
