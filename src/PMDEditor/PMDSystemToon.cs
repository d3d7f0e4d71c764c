using System.Collections.Generic;

namespace PMDEditor
{
	/// <summary>
	/// PMDのトゥーン: the shared toons "toon01.bmp" to "toon10.bmp", and the reduction of PMX
	/// material toons to PMD's table of ten toon names.
	/// </summary>
	public class PMDSystemToon
	{
		public class PmdToonInfo
		{
			/// <summary>More toon files than the table has free slots; some were left out.</summary>
			public bool IsRejection;
			public string[] ToonNames;
			/// <summary>Each material's slot in ToonNames, -1 for none.</summary>
			public int[] MaterialToon;
		}

		public PMDSystemToon() { }

		public static bool IsSystemToon(string name)
		{
			return !string.IsNullOrEmpty(name) && PMD_ToonName.GetDefaultToonTable().ContainsKey(name);
		}

		/// <summary>
		/// A shared toon keeps its own slot (toon03.bmp slot 2); every other toon file takes the
		/// first slot that no material's shared toon uses, in material order. A material whose
		/// file finds no free slot, or has no toon, gets -1.
		/// </summary>
		public PmdToonInfo GetPmdToonFromPmx(Pmx pmx)
		{
			var table = PMD_ToonName.GetDefaultToonTable();
			var info = new PmdToonInfo();
			info.ToonNames = new string[table.Count];
			for (int i = 0; i < info.ToonNames.Length; i++)
				info.ToonNames[i] = PMD_ToonName.GetDefaultToonName(i);
			var used = new bool[info.ToonNames.Length];
			foreach (var m in pmx.MaterialList)
				if (IsSystemToon(m.Toon)) used[table[m.Toon]] = true;

			var fileSlot = new Dictionary<string, int>();
			info.MaterialToon = new int[pmx.MaterialList.Count];
			for (int i = 0; i < pmx.MaterialList.Count; i++)
			{
				string name = pmx.MaterialList[i].Toon;
				int slot = -1;
				if (string.IsNullOrEmpty(name)) { }
				else if (IsSystemToon(name)) slot = table[name];
				else if (!fileSlot.TryGetValue(name, out slot))
				{
					slot = System.Array.IndexOf(used, false);
					if (slot < 0) info.IsRejection = true;
					else
					{
						used[slot] = true;
						info.ToonNames[slot] = name;
						fileSlot.Add(name, slot);
					}
				}
				info.MaterialToon[i] = slot;
			}
			return info;
		}
	}
}
