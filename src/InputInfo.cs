/*
 * Packs an input value and a BindCategory into one int, with the category in the high 16 bits, and
 * unpacks them again.
 */
namespace RalsaFen
{
    public readonly struct InputInfo
    {
        public const int CategoryShift = 16;
        public const int InfoMask = 0xFFFF;
        public const int CategoryMask = unchecked((int)0xFFFF_0000);
        public readonly int Value;

        public InputInfo(int info, BindCategory category)
        {
            // info must fit in 16 bits or it spills into the category bits. For example, info 5
            // with category 3 gives 5 | (3 << 16) = 196613, which unpacks to Info 5 and Category
            // 3.
            Value = info | ((int)category << CategoryShift);
        }

        public InputInfo(int value)
        {
            Value = value;
        }

        public int Info => Value & InfoMask;
        public int Category => (Value & CategoryMask) >> CategoryShift;

        public static implicit operator int(InputInfo inputInfo)
        {
            return inputInfo.Value;
        }

        public override string ToString()
        {
            return $"InputInfo({Info}, {Category})";
        }
    }
}
