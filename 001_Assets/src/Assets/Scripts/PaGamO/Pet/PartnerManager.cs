/*
 * Fetches the partners a player can choose from the server, runs the first-time partner tutorial,
 * and spawns partner prefabs under a container. CheckGetPartners fills _partners only when the
 * course enables pets and the current gc has no partner. CheckStartPartnerTutorial then either
 * spawns the partner the gc already owns, or plays captain dialogue, lets the player pick from
 * _partners, saves the pick and spawns it. The choose step receives whatever _partners holds at
 * that moment, so the list is filled only if CheckGetPartners ran first. Spawned objects live in
 * _partnerGameObjects, which ClearPartners and the input lock methods walk over.
 */
using System.Collections.Generic;
using System.Linq;

using BestHTTP;

using UniRx.Async;

using UnityEngine;

public class PartnerManager : Singleton<PartnerManager>
{
    /// <summary>
    /// Folder prefix that LoadPartnerPrefab joins with "/" and a partner's prefab name.
    /// </summary>
    private const string PartnerPrefabLocation = "Prefabs/Partner";
    [SerializeField]
    private GameObject partnerContainer;
    private PartnerDialoguePanel _partnerDialoguePanel;
    private PartnerChooseController _partnerChooseController;

    /// <summary>
    /// Dialogue type and numbers that GetPartnerDialogues passes to APIPartner.Dialogues.
    /// </summary>
    private const string DialogueTypeNpc = "npc";
    private const string DialogueNumberCaptainIntro = "101";
    private const string DialogueNumberCaptainPetSelected = "102";
    private const string DialogueNumberPetIntro = "103";

    /// <summary>
    /// Refilled by GetPartners: one entry per server pet, sorted by the integer value of its
    /// PartnerType.
    /// </summary>
    private readonly List<Partner> _partners = new List<Partner>();
    /// <summary>
    /// Instances added by CreatePartner; ClearPartners destroys them and empties this list but
    /// leaves _partners as it is.
    /// </summary>
    private readonly List<GameObject> _partnerGameObjects = new List<GameObject>();

    public bool IsDialoguesShowing()
    {
        // False until CheckStartPartnerTutorial has created the panel.
        return _partnerDialoguePanel != null && _partnerDialoguePanel.IsDialoguesShowing;
    }

    public PartnerDialoguePanel DialoguePanel => _partnerDialoguePanel;

    public async UniTask CheckGetPartners()
    {
        if (!CourseManager.Instance.CurrentCourse.IsEnablePet)
        {
            return;
        }

        var gc = UserManager.Instance.CurrentGc();

        if (gc == null)
        {
            return;
        }

        // A gc that already owns a partner skips the request.
        if (gc.HasPartner)
        {
            return;
        }

        await GetPartners();
    }

    public void ClearPartners()
    {
        foreach (var gc in _partnerGameObjects)
        {
            Destroy(gc);
        }

        _partnerGameObjects.Clear();
    }

    public async UniTask CheckStartPartnerTutorial()
    {
        var gc = UserManager.Instance.CurrentGc();

        if (gc == null)
        {
            return;
        }

        if (AttackManager.Instance.IsResumeFight())
        {
            return;
        }

        if (TutorialManager.Instance.IsDoingTutorial())
        {
            return;
        }

        // The panel is created once and reused on later calls.
        if (_partnerDialoguePanel == null)
        {
            var panelPath = "Prefabs/Partner/PanelPartnerDialogue";

            _partnerDialoguePanel = CreatePartnerUIPanel(panelPath).GetComponent<PartnerDialoguePanel>();
        }

        if (gc.HasPartner)
        {
            // Skips spawning when a partner object already exists, so repeated calls do not add
            // copies.
            if (_partnerGameObjects.Count == 0)
            {
                CreatePartner(gc.Partner.PartnerType);
            }
        }
        else if (CourseManager.Instance.CurrentCourse.IsEnableTutorial)
        {
            // isSkipHideUi is true for both captain lines, so the map UI stays hidden and input
            // stays bypassed between them and the choose step; the pet's intro at the end restores
            // them.
            await _partnerDialoguePanel.ShowDialoguesAsync(DialogueTypeNpc,
                DialogueNumberCaptainIntro, true);

            if (_partnerChooseController == null)
            {
                var panelPath = "Prefabs/Partner/PanelPartnerChoose";
                _partnerChooseController = CreatePartnerUIPanel(panelPath).GetComponent<PartnerChooseController>();
            }

            var selectedPartner = await _partnerChooseController.SelectPartner(_partners);

            // The server save and the confirmation dialogue run together, and the partner spawns
            // only after both have finished.
            await UniTask.WhenAll(
                gc.SelectPartner(selectedPartner),
                _partnerDialoguePanel.ShowDialoguesAsync(DialogueTypeNpc,
                    DialogueNumberCaptainPetSelected, true)
            );

            CreatePartner(selectedPartner);

            await UniTask.Delay(System.TimeSpan.FromSeconds(2d));

            // The dialogue type is entry 0 of the partner's enum data, the same value
            // CreatePartner uses as the object name.
            await _partnerDialoguePanel.ShowDialoguesAsync(selectedPartner.GetEnumDataList(0), DialogueNumberPetIntro);
        }
    }

    public void LockInputOnPartner(GameObject lockedPartnerGameObject)
    {
        foreach (var pet in _partnerGameObjects)
        {
            var partnerAi = pet.GetComponent<PartnerAi>();

            if (partnerAi == null)
            {
                continue;
            }

            // Only the locked partner keeps collider input; an object not in the list switches
            // input off on every partner.
            partnerAi.SwitchColliderInput(pet == lockedPartnerGameObject);
        }
    }

    public void UnlockInput()
    {
        foreach (var pet in _partnerGameObjects)
        {
            var partnerAi = pet.GetComponent<PartnerAi>();

            if (partnerAi == null)
            {
                continue;
            }

            partnerAi.SwitchColliderInput(true);
        }
    }

    private async UniTask GetPartners()
    {
        var request = APIPartner.GetPartners();
        var xhr = await RequestManager.Instance.DoQueryAsync(request, HTTPMethods.Post);

        var result = xhr.GetJsonData();

        // Expects "pets" to be a list of dictionaries that each hold "key"; another shape throws a
        // cast or key error.
        var data = (List<object>)result["pets"];

        _partners.Clear();

        _partners.AddRange(
            data.Select(pet => (Dictionary<string, object>)pet)
                .Select(petData => new Partner
                {
                    Name = petData["key"].ToString()
                })
                .OrderBy(p => (int)p.PartnerType)
        );
    }

    private static GameObject LoadPartnerPrefab(string partnerName)
    {
        return (GameObject)ResourcesManager.Instance.GetResources(PartnerPrefabLocation + "/" + partnerName, null);
    }

    private void CreatePartner(Partner.Type partnerType)
    {
        // Entry 1 of the enum data names the prefab. If no prefab is found, nothing is spawned or
        // added to the list.
        var prefab = LoadPartnerPrefab(partnerType.GetEnumDataList(1));

        if (prefab == null)
        {
            return;
        }

        // Passing true keeps the prefab's world position when it is placed under the container.
        var go = Instantiate(prefab, partnerContainer.transform, true);
        go.name = partnerType.GetEnumDataList(0);

        _partnerGameObjects.Add(go);
    }

    private GameObject CreatePartnerUIPanel(string path)
    {
        // The canvas is fetched on each call, and the new panel is parented under it.
        var canvas = ResourcesManager.Instance.GetResources("CanvasPartner", null) as GameObject;
        var panel = Instantiate(ResourcesManager.Instance.GetResources(path, null) as GameObject);
        panel.SetParent(canvas);

        return panel;
    }
}
