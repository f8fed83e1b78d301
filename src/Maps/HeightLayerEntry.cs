/*
 * Pairs a target layer ID with a signed height value; ToString renders them as "ID:height", so
 * layer 3 at -16 prints "3:-16".
 */
namespace RalsaFen.Maps
{
    public readonly struct HeightLayerEntry
    {
        public readonly ushort TargetLayerID;
        public readonly short HeightUnder;

        public HeightLayerEntry(ushort targetLayerID, short heightUnder)
        {
            TargetLayerID = targetLayerID;
            HeightUnder = heightUnder;
        }

        public override string ToString()
        {
            return $"{TargetLayerID}:{HeightUnder}";
        }
    }
}
