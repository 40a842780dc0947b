// Stand-in for UnityEngine.Analytics (Unity engine): the game imports the namespace but calls nothing in it; this class only makes the namespace exist.
namespace UnityEngine.Analytics
{
    public static class Analytics { }
}
