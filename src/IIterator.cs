/// <summary>Walks a collection once: next() gives each element in turn while hasNext() is true.</summary>
public interface IIterator
{
    bool hasNext();
    object next();
}
