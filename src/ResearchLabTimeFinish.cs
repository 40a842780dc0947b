/// <summary>
/// What a research lab's timer runs when the research time is up: the lab finishes its research (not
/// paid with gems). Given where an InvokeTimeFinish is expected, it turns into its finish method.
/// </summary>
public class ResearchLabTimeFinish
{
    private readonly ResearchLab lab;

    public ResearchLabTimeFinish(ResearchLab lab)
    {
        this.lab = lab;
    }

    public void finish()
    {
        lab.finishResearch(false);
    }

    public static implicit operator InvokeTimeFinish(ResearchLabTimeFinish timeFinish)
    {
        return timeFinish.finish;
    }
}
