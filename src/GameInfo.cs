/*
 * Holds shared game state: whether the tutorial is playing and the selected language.
 */
using UnityEngine;

public class GameInfo : Singleton<GameInfo> {

	public enum Language { EN, FR, DE, ES, IT, NL, NO, PT, TR };

	[HideInInspector]
	public bool playingTutorial;

	[HideInInspector]
	public Language gameLanguage;

	public GameInfo () {}
}
