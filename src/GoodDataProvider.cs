/*
 * Loads the goods list from a JSON file, keeps it in a dictionary keyed by numeric id, and writes
 * it back. The file holds the next free id, a '|', then the list. A file without '|' is read as
 * plain JSON, given ids in name order, rewritten in the new format and read again. The id counters
 * are static, so all instances share them, and each Init or Reset starts them over.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class GoodDataProvider
{
	private Goodlist goodsList;
	private Dictionary<goodId, Good> goods;

	public static GoodDataProvider instance;
	private static uint nextId = 1;
	private static uint oldNextId = 0;

	public GoodDataProvider()
	{
		string dataPath = Path.Combine(Application.streamingAssetsPath, "goodList.json");
		Init(dataPath);
	}

	public GoodDataProvider(string file_)
	{
		Init(file_);
	}

	public Dictionary<goodId, Good> Goods
	{
		get { return goods; }
	}

	public Goodlist GoodsList
	{
		get { return goodsList; }
		set
		{
			// Reset clears the dictionary, so after the new list is assigned the map holds only
			// its goods.
			Reset();
			goodsList = value;
			FillGoodsMaps();
		}
	}

	private void Init(string file_)
	{
		nextId = 1;
		oldNextId = 0;
		goods = new Dictionary<goodId, Good>();
		string dataPath = Path.Combine(Application.streamingAssetsPath, file_);
		ReadGoodsFromFile(dataPath, out goodsList);
	}

	private void Reset()
	{
		nextId = 1;
		oldNextId = 0;
		goodsList = null;
		goods.Clear();
	}

	public goodId GetGoodIdFromLegacyStringId(string legacyId_)
	{
		int firstAnf = legacyId_.IndexOf('"');
		int secondAnf = legacyId_.LastIndexOf('"');

		// present at start only
		if (firstAnf != -1)
			legacyId_ = legacyId_.Substring(firstAnf + 1);

		// present at end only
		if (secondAnf != -1)
			legacyId_ = legacyId_.Substring(0, secondAnf - 1);

		return (goodId)0;
	}

	public void SaveGoodList(string filePath_)
	{
		WriteGoodsToFile(filePath_, goodsList);
	}

	public void WriteGoodsToFile(string filePath_, Goodlist goodsList)
	{
		if (!string.IsNullOrEmpty(filePath_))
		{
			if (nextId == 0)
				nextId = 1;

			// Without a stored counter, new ids go on after the highest id in use.
			if (oldNextId == 0)
				foreach (Good good in goodsList.items)
					nextId = Math.Max(nextId, good.mID + 1);

			// Ids are handed out in list order. For example, a file starting with 5 leaves nextId
			// 5 and oldNextId 4; an item at index 4 or later with id 4 or more gets 5, and the
			// next such item gets 6.
			for (int i = 0; i < goodsList.items.Length; i++)
			{
				// more robust old <-> new detection
				if (goodsList.items[i].mID == 0 || (oldNextId != 0 && goodsList.items[i].mID >= oldNextId && i >= oldNextId))
				{
					goodsList.items[i].mID = nextId;
					nextId++;
				}
			}

			// The saved counter is the first id not yet given out, which ReadGoodsFromFile loads
			// back into nextId.
			string goodsListCode = JsonConvert.SerializeObject(nextId);
			goodsListCode = goodsListCode + "|" + JsonConvert.SerializeObject(goodsList);
			File.WriteAllText(filePath_, goodsListCode);
		}
		else
			Debug.LogError("Filepath nicht gefunden");
	}

	public void ReadGoodsFromFile(string filePath_, out Goodlist goodsList_)
	{
		Goodlist gl = new Goodlist();

		if (!string.IsNullOrEmpty(filePath_))
		{
			string goodListString = File.ReadAllText(filePath_);

			// result[0] is the counter and result[1] the JSON list; a single part means the legacy
			// plain JSON format.
			string[] result = goodListString.Split('|');
			if (result.Length == 1)
			{
				//backway compatibility
				try
				{
					gl = JsonConvert.DeserializeObject<Goodlist>(goodListString);
					// AssignIds writes and reads the file again through this provider.
					AssignIds(filePath_, gl);
				}
				catch (FormatException e)
				{
					Debug.Log(e.Message);
				}
			}
			else
			{
				// load id for new additions
				if (!uint.TryParse(result[0], out nextId))
					Debug.LogError("GoodEditor.ReadFromFile gespeicherte ID nicht gültig.)");

				// Stores one below the loaded counter; WriteGoodsToFile compares both ids and list
				// indexes against it.
				oldNextId = nextId - 1;
				gl = JsonConvert.DeserializeObject<Goodlist>(result[1]);
			}

		}
		else
		{
			Debug.LogError("Filepath nicht gefunden");
		}

		goodsList_ = gl;
		// Fills the dictionary from the field goodsList; when the out argument is that field, the
		// line above has already set it.
		FillGoodsMaps();
	}

	private void AssignIds(string filePath_, Goodlist goodsList_)
	{
		List<Good> gl = new List<Good>(goodsList_.items);
		// Sorted A to Z by mGoodNameID, so the first name gets the current nextId and each later
		// one the next number.
		gl.Sort(delegate(Good x, Good y) { return x.mGoodNameID.CompareTo(y.mGoodNameID); }); // A - Z
		foreach (Good good in gl)
		{
			good.mID = nextId;
			nextId++;
		}
		//Write and read again: litle issue with VS Debugger.
		goodsList_.items = gl.ToArray();
		WriteGoodsToFile(filePath_, goodsList_);
		// The rewritten file now contains '|', so this second read takes the counter branch and
		// reloads goodsList and the dictionary.
		ReadGoodsFromFile(filePath_, out goodsList);
	}

	private void FillGoodsMaps()
	{
		foreach (Good entry in goodsList.items)
		{
			// Duplicate ids keep the first good; the dictionary is not cleared here, so earlier
			// entries stay.
			if (goods.ContainsKey((goodId)entry.mID) == false)
			{
				goods.Add((goodId)entry.mID, entry);
			}
		}
	}
}
