using System;

namespace RalsaFen.Entities
{
    // holds information about the current state of a super charge
    public struct SuperChargeInfo
    {
        public bool Input;
        public bool Active;
        public TimeSpan RemainingTime;
        public int RemainingCharges;

        /// <summary>
        /// Default holds one charge; a plain default(SuperChargeInfo) would hold none.
        /// </summary>
        public static SuperChargeInfo MakeDefault()
        {
            return new SuperChargeInfo()
            {
                RemainingCharges = 1
            };
        }
    }
}
