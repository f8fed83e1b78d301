using System;
using System.Collections.Generic;
using Steamworks;

namespace RalsaFen.Steam
{
    /// <summary>
    /// Wraps one Steam inventory result handle; items are read only after the result reports
    /// success, and OnReady fires once they are read.
    /// </summary>
    public class InventoryResult
    {
        private SteamInventoryResult_t result;
        private List<ItemDetails> items;
        private bool succeeded;

        public InventoryResult(SteamInventoryResult_t result)
        {
            this.result = result;
        }

        public bool GetItems()
        {
            if (Succeeded)
            {
                // Buffer holds at most 1024 entries; on return arraySize is overwritten with the
                // number actually written, so the loop below reads only that many.
                uint arraySize = 1024;
                SteamItemDetails_t[] items = new SteamItemDetails_t[arraySize];
                if (SteamInventory.GetResultItems(result, items, ref arraySize))
                {
                    this.items = new List<ItemDetails>();
                    for (int i = 0; i < arraySize; i++)
                        this.items.Add(new ItemDetails(items[i]));

                    // Fires only on a successful read, after Items is filled, so handlers can read
                    // Items directly.
                    OnReady?.Invoke(this);

                    return true;
                }
                else
                {
                    // Items stays as it was (null on a first call) when the read fails.
                    return false;
                }
            }
            else
            {
                // Calling before the status is OK is treated as misuse rather than returning
                // false.
                throw new InvalidOperationException("GetItems was called on a Steam InventoryResult that had not yet succeeded.");
            }
        }

        /// <summary>Events are raised when the OnReady event is hooked.</summary>
        public bool HasEvents => OnReady != null;

        /// <summary>
        /// Returns true if the Status property equals EResult.k_EResultOK.
        /// Returns false if the Status property does not equal that value.
        /// Once the result has succeeded, this is remembered.
        /// </summary>
        public bool Succeeded
        {
            get
            {
                // The cached flag keeps reporting success even if a later status query would no
                // longer return OK.
                if (succeeded)
                    return true;
                else if (Status == EResult.k_EResultOK)
                {
                    succeeded = true;
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the query result of the inventory operation, or a
        /// pending result (k_EResultPending in Steamworks.NET) if it is
        /// not yet ready.
        /// </summary>
        public EResult Status => SteamInventory.GetResultStatus(result);

        /// <summary>
        /// Returns the list of fetched items, or null if the items have not been fetched yet.
        /// </summary>
        public List<ItemDetails> Items => items;

        public event Action<InventoryResult> OnReady;
    }
}
