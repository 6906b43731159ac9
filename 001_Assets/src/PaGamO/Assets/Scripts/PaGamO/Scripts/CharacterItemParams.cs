/*
 * Inspector-set settings for the character picker: item sprites indexed by character position, the
 * arrow and select buttons, the info text fields, the alpha used for items that are not centred,
 * and the ability slot objects, each holding an Expertise child.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Com.TheFallenGames.OSA.CustomParams;
using Com.TheFallenGames.OSA.DataHelpers;
using UnityEngine.UI;

namespace frame8.scrollRectItemsAdapter.CharacterController
{
	[Serializable]
	public class CharacterItemParams : BaseParamsWithPrefabAndData<CharacterItemModel>
	{
		public Sprite[] characters;
		public Button btnNext,btnPrevious;
		public Text characterMotto, characterName, characterSkill1, characterSkill2, characterStory;
		public CommonButton selectBtnParent;

		public float nonSelectedAlphga = 0.7f;
		public List<GameObject> characterAbility = new List<GameObject>();
	}
}
