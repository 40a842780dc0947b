/// <summary>
/// A building that houses troops: how much housing space it still has free.
/// </summary>
public interface HousingSpaceHolder
{
    int getHousingSpaceAvaliable();
}
