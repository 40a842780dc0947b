/// <summary>An info dialog listing unit stacks (GUIItemAtInfo rows) whose remove control takes one unit away.</summary>
public interface IInfoDialogWithUnits
{
    void removeUnit(TID tid, int level);
}
