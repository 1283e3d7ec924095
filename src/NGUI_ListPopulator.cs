using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Fills a list (usually with a UIGrid on the same object) with one prefabItem copy per data row.
/// Row keys go to child widgets: a string sets the UILabel text or the UISprite name, a Texture
/// the UITexture, a bool shows or hides the child, and "OnClick" (a UIEventListener.VoidDelegate)
/// becomes the row's click handler. A key's child is found through itemLookup, else by its name.
/// </summary>
public class NGUI_ListPopulator : MonoBehaviour
{
	/// <summary>
	/// Maps a data key to a widget: target in the prefab, or childName as a path under the row
	/// ("btn_0/label").
	/// </summary>
	[System.Serializable]
	public class ListItemLookup
	{
		public string key;
		public GameObject target;
		public string childName;
	}

	public GameObject prefabItem;
	public ListItemLookup[] itemLookup;

	// Rows are named "0", "1", ... by index; click handlers parse that name.
	public void SetListData(List<Hashtable> rows)
	{
		// A template kept as a child of the list is moved out so it is not counted as a row.
		if (prefabItem.transform.parent == transform) {
			prefabItem.transform.parent = null;
			prefabItem.SetActive(false);
		}

		NGUIManager.DeleteAllChildren(gameObject);
		for (int i = 0; i < rows.Count; i++) {
			GameObject row = NGUITools.AddChild(gameObject, prefabItem);
			row.name = i.ToString();
			SetupPrefabInstanceWithItemData(rows[i], itemLookup, row);
			row.SetActive(true);
		}

		UIGrid grid = GetComponent<UIGrid>();
		if (grid) grid.Reposition();
	}

	// Chains the rows' up/down key navigation in child order.
	public void SetupKeys()
	{
		UIKeyNavigation prev = null;
		for (int i = 0; i < transform.childCount; i++) {
			UIKeyNavigation nav = transform.GetChild(i).GetComponent<UIKeyNavigation>();
			if (!nav) continue;
			nav.onUp = prev ? prev.gameObject : null;
			if (prev) prev.onDown = nav.gameObject;
			prev = nav;
		}
	}

	// Turns the lookup targets into paths under the prefab, so copies can find their widgets, and
	// hides the prefab itself.
	public static void SetupPrefab(GameObject prefab, ListItemLookup[] lookup)
	{
		foreach (ListItemLookup item in lookup) {
			if (!item.target || !string.IsNullOrEmpty(item.childName)) continue;
			string path = item.target.name;
			for (Transform t = item.target.transform.parent; t && t != prefab.transform; t = t.parent)
				path = t.name + "/" + path;
			item.childName = path;
		}
		prefab.SetActive(false);
	}

	public static void SetupPrefabInstanceWithItemData(Hashtable data, ListItemLookup[] lookup, GameObject instance)
	{
		foreach (DictionaryEntry entry in data) {
			string key = (string)entry.Key;
			object value = entry.Value;
			if (value is UIEventListener.VoidDelegate) {
				UIEventListener.Get(instance).onClick = (UIEventListener.VoidDelegate)value;
				continue;
			}

			Transform child = FindWidget(instance.transform, key, lookup);
			if (!child) continue;
			GameObject go = child.gameObject;

			if (value is bool) {
				go.SetActive((bool)value);
			} else if (value is string) {
				UILabel label = go.GetComponent<UILabel>();
				UISprite sprite = go.GetComponent<UISprite>();
				if (label) label.text = (string)value;
				else if (sprite) sprite.spriteName = (string)value;
			} else if (value == null || value is Texture) {
				UITexture tex = go.GetComponent<UITexture>();
				if (tex) tex.mainTexture = (Texture)value;
			}
		}
	}

	static Transform FindWidget(Transform root, string key, ListItemLookup[] lookup)
	{
		if (lookup != null) {
			foreach (ListItemLookup item in lookup) {
				if (item.key != key || string.IsNullOrEmpty(item.childName)) continue;
				return root.Find(item.childName);
			}
		}
		return FindDeep(root, key);
	}

	static Transform FindDeep(Transform t, string name)
	{
		for (int i = 0; i < t.childCount; i++) {
			Transform child = t.GetChild(i);
			if (child.name == name) return child;
			Transform found = FindDeep(child, name);
			if (found) return found;
		}
		return null;
	}
}
