/// <summary>
/// Sent with Msg_TransformTo: the unit (name and level) a hit unit turns into and for how long.
/// </summary>
public interface IUnitTransform
{
    string getUnitName();
    int getUnitLevel();
    float getTransfDuration();
}
