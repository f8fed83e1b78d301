/*
 * Holds the inventory: a sparse list of items keyed by slot index, pending rewards and the cursor
 * selection, all saved and loaded as one object. Contents is written as two parallel arrays,
 * Indices and Values, in the same enumeration order, so Load pairs them by position.
 */
using System;
using System.Collections.Generic;
using RalsaFen.GUI;

namespace RalsaFen
{

public class InventoryState : ISavable, ILoadable<InventoryState>
{
	public SparseList<InventoryItems> Contents;
	public List<PendingReward> Pending;
	public ScrollableWindowState SelY;
	public int SelX;

	public InventoryState()
	{
		this.Contents = new SparseList<InventoryItems>();
		this.Pending = new List<PendingReward>();
	}

	public void RemovePendingItems()
	{
		if (Pending == null) return;

		// Iterates backwards so RemoveAt doesn't shift entries not yet visited.
		for (int a=Pending.Count-1; a>=0; a--) {
			if (Pending[a].RemoveOnExitViaMenu) {
				Pending.RemoveAt(a);
			}
		}
	}

	public void Add(InventoryItems item)
	{
		Contents.Add(item);
	}

	public void Remove(int index)
	{
		Contents.RemoveAt(index);
	}

	public int GetQuantity(InventoryItems type)
	{
		int ret = 0;

		// Counts slots holding the given item type; each matching entry adds one.
		foreach (var kv in Contents) {
			if (kv.Value == type) ret++;
		}

		return ret;
	}

	public void Save(BinJsonWriter writer)
	{
		using (writer.OpenObject()) {
			writer.Write("SelX", SelX);
			SelY.Save(writer, "SelY");
			{
				using (writer.OpenArray("Indices")) {
					foreach (var kv in Contents) writer.Write(kv.Key);
				}
				using (writer.OpenArray("Values")) {
					foreach (var kv in Contents) writer.Write((int)kv.Value);
				}
			}
			using (writer.OpenArray("Pending")) {
				foreach (var p in Pending) {
					p.Save(writer);
				}
			}
		}
	}

	public InventoryState Load(JVal json)
	{
		//This is a special function because saving is structured differently, but I still want clean loading/saving code.
		//In particular, I wanted the contents to be in an object (dict) so I save it as separate key/value arrays.
		if (!json.IsObject) throw new SaveCorruptionException("InventoryState must be an object");
		SelX = json.GetInt("SelX", 0);
		SelY = new ScrollableWindowState().Load(json["SelY"]);

		Contents = new SparseList<InventoryItems>();
		Pending = new List<PendingReward>();

		var p = json["Pending"];
		if (p.IsArray) {
			foreach (var n in p.ArrayValues) {
				var pr = new PendingReward().Load(n);
				// Pending rewards whose item loads as None are dropped.
				if (pr.Item != InventoryItems.None) Pending.Add(pr);
			}
		}

		var indices = json["Indices"];
		// A missing or non-array Indices or Values leaves Contents empty but keeps the loaded
		// selection and pending rewards.
		if (!indices.IsArray) return this;
		var values = json["Values"];
		if (!values.IsArray) return this;
		// Extra entries in the longer array are ignored; e.g. 5 indices and 3 values restore only
		// the first 3 slots.
		int size = Math.Min(indices.Count, values.Count);

		for (int a=0; a<size; a++) {
			if (!indices[a].IsNumber) continue;
			if (!values[a].IsNumber) continue;
			// Places each value at its saved index rather than appending it.
			Contents[(int)indices[a]] = (InventoryItems)(int)values[a];
		}
		return this;
	}
}

}
