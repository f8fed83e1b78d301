/*
 * Starts Steam inventory requests and tracks their results until they can be read. Each request
 * method wraps the new handle in an InventoryResult and adds it to a pending list. It returns null
 * when Steam isn't initialized, the call fails or the handle is invalid. ProcessInventoryResults,
 * polled by the caller, reads the items of finished results, which raises their OnReady event, and
 * drops results that failed or have no listener.
 */
using System.Collections.Generic;
using Steamworks;

namespace RalsaFen.Steam
{
    public class SteamInventoryWrapper : ISteamInventory
    {
        public SteamInventoryWrapper(SteamManager parent)
        {
            this.parent = parent;
            this.pendingResults = new List<InventoryResult>();
        }

        public InventoryResult AddPromoItem(int id)
        {
            if (Parent.Initialized && SteamInventory.AddPromoItem(out var result, new SteamItemDef_t(id)))
            {
                if (result != SteamInventoryResult_t.Invalid)
                {
                    var wrapper = new InventoryResult(result);
                    pendingResults.Add(wrapper);
                    return wrapper;
                }
            }

            return null;
        }

        public InventoryResult TriggerItemDrop(int id)
        {
            if (Parent.Initialized && SteamInventory.TriggerItemDrop(out var result, new SteamItemDef_t(id)))
            {
                if (result != SteamInventoryResult_t.Invalid)
                {
                    var wrapper = new InventoryResult(result);
                    pendingResults.Add(wrapper);
                    return wrapper;
                }
            }

            return null;
        }

        public InventoryResult GetAllItems()
        {
            if (Parent.Initialized && SteamInventory.GetAllItems(out var result))
            {
                if (result != SteamInventoryResult_t.Invalid)
                {
                    var wrapper = new InventoryResult(result);
                    pendingResults.Add(wrapper);
                    return wrapper;
                }
            }

            return null;
        }

        public void ProcessInventoryResults()
        {
            if (Parent.Initialized)
            {
                // Walks backwards so RemoveAt doesn't shift entries that haven't been visited yet.
                for (int i = pendingResults.Count - 1; i >= 0; i--)
                {
                    InventoryResult result = pendingResults[i];
                    // A result whose OnReady is unhooked at the first poll is dropped for good, so
                    // callers must subscribe before the next ProcessInventoryResults call.
                    if (!result.HasEvents)
                    {
                        // OnReady is not being used, so we can safely clean things up without it
                        pendingResults.RemoveAt(i);
                        continue;
                    }

                    var status = result.Status;
                    // Pending results stay in the list and are checked again on the next call.
                    if (status != EResult.k_EResultOK && status != EResult.k_EResultPending)
                    {
                        // we can safely remove results that have errored or timed out
                        pendingResults.RemoveAt(i);
                    }
                    else if (result.Succeeded)
                    {
                        // The result is removed whether or not GetItems managed to read the items;
                        // when the read fails, OnReady is not raised.
                        result.GetItems();
                        // we can safely remove the result now that we have the information we need
                        pendingResults.RemoveAt(i);
                    }
                }
            }
        }

        public SteamManager Parent => parent;

        private SteamManager parent;
        private List<InventoryResult> pendingResults;
    }
}
