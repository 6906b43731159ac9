/*
 * Holds one picker item's views and finds its character Image at child path "image" under the item
 * root when views are collected.
 */
using UnityEngine;
using UnityEngine.UI;
using frame8.Logic.Misc.Other.Extensions;
using Com.TheFallenGames.OSA.Core;

namespace frame8.scrollRectItemsAdapter.CharacterController
{
	public class CharacterItemViewsHolder : BaseItemViewsHolder
	{
		public Image characterImg;

		public override void CollectViews()
		{
			base.CollectViews();

			root.GetComponentAtPath("image", out characterImg);
		}
	}
}
