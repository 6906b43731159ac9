/*
 * Data for one picker item: its list index, which also selects its sprite, and its character key.
 */
using UnityEngine;

namespace frame8.scrollRectItemsAdapter.CharacterController
{
	public class CharacterItemModel
	{
		public int id;
		public string key;
	}
}
