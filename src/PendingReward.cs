/*
 * An immutable pairing of an inventory item with a flag, saved as an object that holds the item's
 * integer value under "Item" and the flag under "RemExit".
 */
using Franca;


namespace RalsaFen
{
    public readonly struct PendingReward:ISavable,ILoadable<PendingReward>
    {
        public readonly InventoryItems Item;
        public readonly bool RemoveOnExitViaMenu;
        public PendingReward(InventoryItems item,bool removeOnExitViaMenu)
        {
            this.Item=item;
            this.RemoveOnExitViaMenu=removeOnExitViaMenu;
        }

        public void Save(BinJsonWriter writer)
        {
            using(writer.OpenObject())
            {
                writer.Write("Item",(int)Item);
                writer.Write("RemExit",RemoveOnExitViaMenu);
            }
        }

        /// <summary>
        /// Returns a new value and ignores this instance. A bare integer is read as the item with
        /// the flag set to false. Any other non-object gives default, which is item 0 with flag
        /// false.
        /// </summary>
        public PendingReward Load(JVal json)
        {
            if(!json.IsObject)
            {
                if(json.IsInt)
                    return new PendingReward((InventoryItems)(int)json,false);

                return default(PendingReward);
            }

            // Missing keys fall back to 0 and false.
            var item=json.GetInt("Item",0);
            var removeOnExitViaMenu=json.GetBool("RemExit",false);
            return new PendingReward((InventoryItems)item,removeOnExitViaMenu);
        }
    }
}
