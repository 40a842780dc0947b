/// <summary>
/// A tutorial step by name (data/TutorialEventModel.csv): the delay in seconds before it starts and
/// up to three texts (TID names) shown one after another.
/// </summary>
public class TutorialEventModel : BaseModel<TutorialEventModel>
{
    public string Name;
    public int StartDelay;
    public string TutorialText1;
    public string TutorialText2;
    public string TutorialText3;
}
