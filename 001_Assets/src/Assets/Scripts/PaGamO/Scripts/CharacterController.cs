/*
 * Drives a character picker built on an OSA recycling scroll list, with one item per
 * CharacterManager character; each item shows the sprite chosen by its index. Every frame, Update
 * finds the item in the middle of the visible ones, stores its data index in nowIndex, and dims
 * the other visible items. The arrow buttons and drags hide the info panel, scroll the list, and
 * after a delay show the motto, name, story and skills for nowIndex again, which also toggles the
 * arrows. The select button plays a sound, shows a loading modal, and chooses character nowIndex +
 * 1.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using frame8.Logic.Misc.Other.Extensions;
using System;
using I2.Loc;
using Com.TheFallenGames.OSA.Core;
using Com.TheFallenGames.OSA.CustomParams;

namespace frame8.scrollRectItemsAdapter.CharacterController
{
	public class CharacterController : OSA<CharacterItemParams, CharacterItemViewsHolder>, IBeginDragHandler, IEndDragHandler
	{
		/// <summary>
		/// Data index of the centred character, refreshed every frame; the buttons, the info text
		/// and the final choice all read it.
		/// </summary>
		private int nowIndex;
		/// <summary>
		/// True when the last info display was at either end of the list, so the next display
		/// restarts the arrow fade animations.
		/// </summary>
		private bool isNeedToResetBtnAlpha = false;
		private Action _onDragEnd, _onBeginDrag;

		private enum CharacterAudioEnum
		{
			CharacterSelect,
			CharacterDecide
		}
		
		protected override void Update()
		{
			// Middle slot of the visible items: slot 2 when five are visible, slot 1 when two are
			// visible.
			var middleIndex = _VisibleItemsCount / 2;
			var nowMoveObj = _VisibleItems[middleIndex];
			
			// With two or fewer visible, the item in the middle slot is treated as one past the
			// selection unless it is the last item. For example, visible items 0 and 1 give
			// nowIndex 0 and highlight slot 0.
			if(_VisibleItemsCount <= 2)
			{
				nowIndex = nowMoveObj.ItemIndex == _Params.Data.Count - 1 ? nowMoveObj.ItemIndex : nowMoveObj.ItemIndex - 1;
				middleIndex = nowIndex == 0 ? 0 : middleIndex;
			}
			else
				nowIndex = nowMoveObj.ItemIndex;
				
			ChangeImgColor(middleIndex);
		}
		
		protected override void Start()
		{
			base.Start();
			BindEvent();
			SetUILanguage();

			// The info is shown straight afterwards, while nowIndex is still 0 because Update has
			// not run yet.
			OnItemCountChangeRequested(Singleton<CharacterManager>.Instance.GetCharacters().Count);

			ShowCharacterInfo();

		}

		protected override CharacterItemViewsHolder CreateViewsHolder(int itemIndex)
		{
			CharacterItemViewsHolder customViewHolder = new CharacterItemViewsHolder();
			customViewHolder.Init(_Params.itemPrefab, itemIndex);

			return customViewHolder;
		}

		protected override void UpdateViewsHolder(CharacterItemViewsHolder newOrRecycled)
		{
			CharacterItemModel model = _Params.Data[newOrRecycled.ItemIndex];
			
			// The sprite is chosen by model id, which equals the item index, so the sprite array
			// must follow CharacterManager's order.
			newOrRecycled.characterImg.sprite = _Params.characters[model.id];

		}

		public void OnItemCountChangeRequested(int newCount)
		{
			_Params.Data.Clear();
			
			// newCount must not exceed the character list length, or this indexing fails.
			for (int i = 0; i < newCount; i++)
				_Params.Data.Add(CreateNewModel(i,Singleton<CharacterManager>.Instance.GetCharacters()[i].key));

			ResetItems(newCount);
		}

		private CharacterItemModel CreateNewModel(int itemIndex, string characterKey)
		{
			CharacterItemModel model = new CharacterItemModel() { id = itemIndex, key = characterKey };
			
			return model;
		}

		private void BindEvent()
		{
			_Params.btnNext.onClick.AddListener(() => OnButtonClickScrollTo(nowIndex + 1));
			_Params.btnPrevious.onClick.AddListener(() => OnButtonClickScrollTo(nowIndex - 1));
			
			// The end of a drag shows the info again after 0.5 s; the start of a drag hides it at
			// once.
			BindEventCallback(OnDragEndCallback, HideCharacterInfo);
			
			_Params.selectBtnParent.AddClick(ChooseCharacter);

		}
		
		private void BindEventCallback(Action onDragEnd, Action onBeginDrag)
		{
			_onDragEnd = onDragEnd;
			_onBeginDrag = onBeginDrag;
		}

		public void OnBeginDrag(PointerEventData eventData) => _onBeginDrag?.Invoke();

		public void OnEndDrag(PointerEventData eventData) => _onDragEnd?.Invoke();

		private void SetUILanguage()
		{
			_Params.selectBtnParent.gameObject.SetActive(true);
		}

		private void OnButtonClickScrollTo(int index)
		{
			if (index < 0 || index >= GetItemsCount())
				return;
			
			HideCharacterInfo();
			// The info is shown again after 0.7 s, matching the scroll time, so Update has moved
			// nowIndex to the target by then.
			SmoothScrollTo(index, 0.7f, 0f, 0f, null, false);
			Invoke("ShowCharacterInfo",0.7f);
			
		}

		private void ChangeImgColor(int middleIndex)
		{
			// The centred item fades to full alpha over 0.1 s, and every other visible item fades
			// to nonSelectedAlphga.
			_VisibleItems[middleIndex].characterImg.CrossFadeAlpha(1,0.1f,false);
			for(int i = 0 ; i < _VisibleItemsCount ; i++)
			{
				if(i != middleIndex)
					_VisibleItems[i].characterImg.CrossFadeAlpha(_Params.nonSelectedAlphga,0.1f,false);
			}
		}

		private void PlayCharacterAudio(CharacterAudioEnum audioType)
		{
			switch(audioType)
			{
				case CharacterAudioEnum.CharacterSelect:
					Singleton<AudioController>.Instance.PlayCharacterSelectSound();
					break;
				case CharacterAudioEnum.CharacterDecide:
					Singleton<AudioController>.Instance.PlayCharacterDecideSound();
					break;
			}
		}

		private void OnDragEndCallback()
		{
			Invoke("ShowCharacterInfo",0.5f);
		}

		private void ShowCharacterInfo()
		{
			ChangeCharacterInfo(false);
			UpdateButtonStatus();
		}

		private void HideCharacterInfo()
		{
			ChangeCharacterInfo(true);
		}

		private void UpdateButtonStatus()
		{
			// Hides the next arrow on the last character and the previous arrow on the first. The
			// arrow's parent object is toggled, not the button itself.
			_Params.btnNext.transform.parent.gameObject.SetActive(	nowIndex != GetItemsCount() - 1 );
			_Params.btnPrevious.transform.parent.gameObject.SetActive( nowIndex != 0 );
			
			if(isNeedToResetBtnAlpha)
			{
				_Params.btnNext.GetComponent<Animator>().Play("BtnAlpha",0,0);
				_Params.btnPrevious.GetComponent<Animator>().Play("BtnAlpha",0,0);
			}
			
			// True at either end, for example at nowIndex 0 or at count - 1.
			isNeedToResetBtnAlpha = nowIndex == GetItemsCount() - 1 || !(nowIndex > 0);
			
		}

		private void ChangeCharacterInfo(bool isHideText)
		{
			if(isHideText)
			{
				// Hiding clears the texts and alpha instantly and turns off every Expertise
				// marker. It also plays the select sound, so every button scroll or drag start is
				// audible.
				_Params.characterMotto.text = "";
				_Params.characterName.text = "";
				_Params.characterStory.text = "";
				_Params.characterSkill1.text = "";
				_Params.characterSkill2.text = "";
					
				_Params.characterMotto.CrossFadeAlpha(0,0,false);
				_Params.characterName.CrossFadeAlpha(0,0,false);
				_Params.characterStory.CrossFadeAlpha(0,0,false);
				_Params.characterSkill1.CrossFadeAlpha(0,0,false);
				_Params.characterSkill2.CrossFadeAlpha(0,0,false);
					
				foreach(GameObject g in _Params.characterAbility)
					g.FindChild("Expertise").SetActive(false);
						
				PlayCharacterAudio(CharacterAudioEnum.CharacterSelect);
				return;
			}
			
			// Localization keys are 1-based: nowIndex 0 reads Character/Motto/1.
			_Params.characterMotto.text = ScriptLocalization.Get("Character/Motto/"+(nowIndex + 1));
			_Params.characterName.text = Singleton<CharacterManager>.Instance.GetCharacters()[nowIndex].name;
			_Params.characterStory.text = ScriptLocalization.Get("Character/Story/" + (nowIndex + 1));

			// Becomes true once skill slot 1 has been filled, so later special abilities go to
			// slot 2; a third one would overwrite slot 2.
			bool isFirstSkillText = false;
			for(int i = 0; i < _Params.characterAbility.Count ; i++)
			{
				bool isSpecialAbility = Singleton<CharacterManager>.Instance.GetCharacters()[nowIndex].IsSpecialAbility(i);
				_Params.characterAbility[i].FindChild("Expertise").SetActive(isSpecialAbility);
					
				if(isSpecialAbility)
				{
					// The skill is shown with 100 added: a GetSkill result of 20 displays as 120%.
					int skill = Singleton<CharacterManager>.Instance.GetCharacters()[nowIndex].GetSkill(i) + 100;
					(isFirstSkillText ? _Params.characterSkill2 : _Params.characterSkill1).text = ScriptLocalization.Get("Character/Skill/"+(i+1)) + string.Format("{0}%",skill);
						
					if(isFirstSkillText == false )
						isFirstSkillText = true;
				}
			}
			
			_Params.characterMotto.CrossFadeAlpha(1,0.5f,false);
			_Params.characterName.CrossFadeAlpha(1,0.5f,false);
			_Params.characterStory.CrossFadeAlpha(1,0.5f,false);
			_Params.characterSkill1.CrossFadeAlpha(1,0.5f,false);
			_Params.characterSkill2.CrossFadeAlpha(1,0.5f,false);
		}

		private void ChooseCharacter()
		{
			PlayCharacterAudio(CharacterAudioEnum.CharacterDecide);
			Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes,"",ModalFactory.HasProgress.No,1);
			// CharacterManager receives a 1-based choice, so nowIndex 2 sends 3.
			Singleton<CharacterManager>.Instance.ChooseCharacter(nowIndex + 1);
		}
	}
}
