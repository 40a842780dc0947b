/// <summary>Which team a trigger, spell or area effect acts on.</summary>
public enum AffectToTeam
{
    None,
    Attacker,
    Defender,
    AttackerAndDefender
}
