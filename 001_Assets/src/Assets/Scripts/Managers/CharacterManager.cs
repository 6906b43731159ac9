/*
 * Loads the game's characters from a server request into an in-memory list, looks them up by id,
 * and sends the player's character choice to the server before signing in again and opening the
 * hexagon map scene. It also picks character sprites from resources, preferring a course- or
 * country-specific variant and falling back to a general image. CharacterCheck has to run before
 * GetCharacterById or GetCharacters return anything, since the list fills only from the server
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;
using Valderix.Exceptions;
using UniRx.Async;
using UnityEngine;
using UnityEngine.UI;

public class CharacterManager : Singleton<CharacterManager> {
    /// <summary>
    /// Server error code that ChooseCharacter handles the same way as a successful choice.
    /// </summary>
    private const string ErrorCodeAlreadyChosen = "GENERAL005";
    private const string DefaultCharacterImage = "Images/Character/profilepic_default";
    private const string GeneralCharacterObjName = "LargeCharacter";

    /// <summary>
    /// Returned as-is by GetCharacters, so callers share this list and see it cleared and refilled
    /// on the next load.
    /// </summary>
    private readonly List<Character> _characters = new List<Character>();

    /// <summary>
    /// Throws a plain Exception when there is no current gc, and NoSelectedCharacterException after
    /// loading when the gc has no character yet.
    /// </summary>
    public async UniTask CharacterCheck() {
        var gc = Singleton<UserManager>.Instance.CurrentGc();
        if (gc == null) throw new Exception("No gc found, cannot select character");
        await GetCharactersFromServer();
        if (!gc.HasCharacter) throw new NoSelectedCharacterException();
    }

    /// <summary>
    /// Plays the intro story video only for a gc without a character and only when the remote
    /// config turns videos on.
    /// </summary>
    public async UniTask CheckCourseCharacterVideo() {
        var gc = Singleton<UserManager>.Instance.CurrentGc();
        if (gc == null) return;
        if (gc.HasCharacter) return;
        if (!Singleton<RemoteServerConfig>.Instance.IsTurnOnVideo) return;
        await Singleton<CourseVideoManager>.Instance.PlayCourseVideo(CourseVideoManager.CourseVideo.IntroStory, false);
    }

    public Character GetCharacterById(int id) {
        return _characters.FirstOrDefault(c => c.id == id);
    }

    public List<Character> GetCharacters() {
        return _characters;
    }

    /// <summary>
    /// async void, so the caller cannot await or catch what it throws. On success the id is stored
    /// on the current gc before signing in again.
    /// </summary>
    public async void ChooseCharacter(int id) {
        try {
            var request = APIGameCharacter.ChooseCharacter(id.ToString());
            await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
            SaveCurrentCharacterId(id);
            await Singleton<AccountProviderManager>.Instance.AutoSignIn();
            ScenesController.ToScenes(ScenesController.ScenesHexagonMap);
        } catch (Exception e) {
            switch (e) {
                // The already-chosen error signs in and moves to the map without saving the id
                // locally.
                case ResponseHasErrorException ex when ex.ErrorCode == ErrorCodeAlreadyChosen:
                    await Singleton<AccountProviderManager>.Instance.AutoSignIn();
                    ScenesController.ToScenes(ScenesController.ScenesHexagonMap);
                    break;
                case ResponseHasErrorException ex:
                    throw ex;
                default:
                    throw;
            }
        }
    }

    public Sprite GetCharacterHexSprite(string key) {
        var imageLoadedPath = "Images/Character/avatar_" + key;
        return GetCountryAvatarImage(imageLoadedPath);
    }

    public void OpenCharacterImage(string key, GameObject parent) {
        var hasFound = false;
        var imageCharacters = parent.GetAllChild();

        var countryCat = Singleton<CourseManager>.Instance.GetCurrentCourseCategory().ToLower();
        var courseSpecificKey = key + "_" + countryCat;

        // A child named key_category, such as the key plus "_msia" for a category "MSIA", wins
        // over the plain key when it exists.
        key = parent.FindChild(courseSpecificKey) != null ? courseSpecificKey : key;

        // Every child not matching the key is deactivated, including the general object, which is
        // turned back on below only when nothing matched.
        for (var i = 0; i < imageCharacters.Count(); i++) {
            imageCharacters[i].SetActive(key == imageCharacters[i].name);
            if (!hasFound && key == imageCharacters[i].name) hasFound = true;
        }

        // With no matching child, the general object shows the large sprite for the key instead.
        if (hasFound) return;
        var general = parent.FindChild(GeneralCharacterObjName);
        var charImage = general.GetComponentInChildren<Image>();
        charImage.sprite = GetCharacterImageLarge(key);
        general.SetActive(true);
    }

    public Sprite GetCharacterImageTopBoard(string key) {
        var imageLoadedPath = "Images/Character/top_board_" + key;
        return GetCountryAvatarImage(imageLoadedPath);
    }

    public Sprite GetCharacterImageLarge(string key) {
        var imageLoadedPath = "Images/Character/large_" + key;
        return GetCountryAvatarImage(imageLoadedPath);
    }

    public Sprite GetDefaultCharacterImage() {
        return Singleton<ResourcesManager>.Instance.GetResources(DefaultCharacterImage, typeof(Sprite)) as Sprite;
    }

    private static void SaveCurrentCharacterId(int id) {
        Singleton<UserManager>.Instance.CurrentGc().character_id = id;
    }

    async UniTask GetCharactersFromServer() {
        var request = APIGameCharacter.GetCharacters();
        var result = await Singleton<RequestManager>.Instance.DoQueryAsync(request, HTTPMethods.Post);
        ParseCharactersResult(result.GetJsonData());
    }

    /// <summary>
    /// Abilities are paired with ability_names by position: names ["atk","def"] and values [3,5]
    /// give {atk:3, def:5}. Each character may list no more abilities than there are names.
    /// </summary>
    void ParseCharactersResult(Dictionary<string, object> data) {
        _characters.Clear();
        var keys = ((List<object>)data["ability_names"]).Select(t => t.ToString()).ToList();
        foreach (Dictionary<string, object> gameCharacter in (List<object>)data["characters"]) {
            var abilities = new Dictionary<string, int>();
            var dbAbilities = (List<object>)gameCharacter["abilities"];
            for (var i = 0; i < dbAbilities.Count; i++) {
                abilities.Add(keys[i], Convert.ToInt32(dbAbilities[i]));
            }


            var character = new Character {
                id = Convert.ToInt32(gameCharacter["id"]),
                key = gameCharacter["key"].ToString(),
                name = gameCharacter["name"].ToString(),
                race = gameCharacter["race"].ToString(),
                type = gameCharacter["type"].ToString(),
                abilities = abilities
            };

            _characters.Add(character);
        }
    }

    /// <summary>
    /// For the Malaysia course category it first tries the path plus "_malaysia", e.g.
    /// avatar_x_malaysia, and falls back to the plain path when that sprite is missing.
    /// </summary>
    private static Sprite GetCountryAvatarImage(string imageLoadedPath) {
        Sprite icon = null;
        if (Singleton<CourseManager>.Instance.CurrentCourse.category == CourseCategory.MsiaCategory)
            icon = Singleton<ResourcesManager>.Instance
                .GetResources(imageLoadedPath + "_" + "Malaysia".ToLower(),
                    typeof(Sprite)) as Sprite;

        icon = icon == null
            ? Singleton<ResourcesManager>.Instance.GetResources(imageLoadedPath, typeof(Sprite)) as Sprite
            : icon;
        return icon;
    }
}
