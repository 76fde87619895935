/*
 * A ScriptableObject holding a serialized list of names. Exists does a linear, case-sensitive
 * match, and Items returns the live list itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceList : ScriptableObject {
	[SerializeField]
	private List<string> m_items = new List<string>();
	public bool Exists(string filename) {
		for (int i = 0; i < m_items.Count; ++i) {
			if (m_items[i].Equals(filename)) {
				return true;
			}
		}
		return false;
	}

	public List<string> Items {
		get {
			return m_items;
		}
	}
}
