/*
 * Something that can write itself through a BinJsonWriter.
 */
namespace RalsaFen;

public interface ISavable
{
    void Save(BinJsonWriter writer);
}
