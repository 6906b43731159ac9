/*
 * Builds the character selection screen. It shows a loading modal, fills a SwipePage with one
 * CharacterPanel page per character, and gives each page a matching top button with its own sprite
 * and click handler. It then starts the selection music and hides the modal. Page index and
 * top-button index are kept equal, so swiping to page idx highlights topButtons[idx] and clicking
 * button idx moves to page idx. The confirm button passes the current page's character id to
 * CharacterManager.ChooseCharacter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelect : MonoBehaviour
{
    private const string CharacterPrefabPath = "Prefabs/CharacterSelect/PanelCharacterV2";
    public SwipePage swipePage;

    public Button[] topButtons;
    public Button btnConfirm;

    private void Start()
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, string.Empty);
        init();
        AddCharacterPages();
        // Needs at least one top button; the first page starts highlighted.
        HighlightTopButton(topButtons[0]);
        Singleton<AudioController>.Instance.PlayCharacterSelectBgMusic();
        Singleton<ModalFactory>.Instance.HideLoadingModal();
    }

    private void init()
    {
        swipePage.Initialize();
        swipePage.RemoveAllPages();
        swipePage.AddOnSwipeDone(OnSwipeDone);
        characterMapping.Clear();

        if (btnConfirm != null)
        {
            // Confirm sends the id of the page shown at that moment, read through its
            // CharacterPanel component.
            btnConfirm.onClick.AddListener(() =>
            {
                Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, string.Empty);
                Singleton<CharacterManager>.Instance.ChooseCharacter(GetCharacterId());
            });            
        }
    }

    private void OnSwipeDone(int idx)
    {
        HighlightTopButton(topButtons[idx]);
    }

    private void OnTopBoardClick(Button btn, int idx)
    {
        HighlightTopButton(btn);
        swipePage.MoveToPage(idx);
    }

    private void HighlightTopButton(Button btn)
    {
        RestoreAllTopButtons();
        // The chosen button is drawn 10% larger; every other top button is reset to scale 1 first,
        // so only one stands out.
        btn.transform.localScale = Vector2.one * 1.1f;
    }

    private void RestoreAllTopButtons()
    {
        foreach (var button in topButtons)
        {
            button.transform.localScale = Vector2.one;
        }
    }

    private int GetCharacterId()
    {
        return swipePage.GetCurrentPage().GetComponent<CharacterPanel>().GetCharacterId();
    }

    private void AddCharacterPages()
    {
        var idx = 0;
        var characters = Singleton<CharacterManager>.Instance.GetCharacters();
        
        // With more characters than top buttons, only the last topButtons.Length are kept so every
        // page has a button. For example, 5 characters and 3 buttons give GetRange(2, 3), which
        // keeps characters 2 to 4.
        if(characters.Count > topButtons.Length)
        {
            characters = characters.GetRange(characters.Count - topButtons.Length, topButtons.Length);
        }
        
        foreach (var character in characters)
        {
            var characterGameObject = (GameObject)Instantiate(Singleton<ResourcesManager>.Instance.GetResources(CharacterPrefabPath));
            characterGameObject.GetComponent<CharacterPanel>().SetCharacter(character);
            swipePage.AddPage(characterGameObject);
            characterMapping.Add(character.key, idx);
            InitTopButton(idx, character);
            idx++;
        }
    }

    private void InitTopButton(int idx, Character character)
    {
        var btn = topButtons[idx];
        btn.image.sprite = character.GetTopButtonSprite();
        // The index is stored in the button name and read back by the click handler to choose the
        // page.
        btn.name = idx.ToString();
        btn.onClick.AddListener(() =>
        {
            OnTopBoardClick(btn, Convert.ToInt32(btn.name));
        });
    }

    /// <summary>
    /// Character key to page index, filled in the order pages are added and cleared in init.
    /// </summary>
    readonly Dictionary<string, int> characterMapping = new Dictionary<string, int>();
}
