/*
 * Lets the user pick which content sections are current, switching between two modes: a browse
 * mode and a choose mode. Browse mode lists the sections already marked as doing, and lets the
 * user untick them or toggle them all. Choose mode drills down from publisher to subject to book
 * volume to sections, and ticks leaf sections. Both modes edit the shared _chosenSectionIds list,
 * which DoSetDoingSectionId uploads before the screen drops back to browse mode. The Previous
 * button is rebound at each level through UpdatePreviousState, and item callbacks rebuild the
 * lists while the user navigates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Valderix;
using Valderix.AnalyticsEvents;
using UniRx.Async;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ContentChoose : MonoBehaviour
{
    public GameObject panelTop;
    public GameObject hintModal;
    public GameObject panelContent;
    public GameObject panelListBottom;
    
    public Transform vListViewContainer;
    public Transform hListViewContainer;
    
    public GameObject panelCurrentPath;
    public GameObject panelPublishers;
    public GameObject blockBetween;
    public GameObject blockSearch;
    public GameObject blockAddedNumber;
    public GameObject blockCurrentPublisher;
    public GameObject blockCurrentBookVolume;
    public GameObject blockCurrentSubject;
    public Text txtCurrentPublisher;
    public Text txtCurrentSubject;
    public Text txtCurrentBookVolume;

    public Text txtAddedNumber;
        
    public ValderixButton btnConfirm;
    public Button btnChooseContent;
    public Button btnPrevious;
    public Button btnSelectAll;
    public Button btnDeSelectAll;
    public Button btnSelectAllBrowseMode;

    public Button btnSearch;
    public InputField inputSearch;

    /// <summary>
    /// Cap on _chosenSectionIds when ticking one by one or using Select All in choose mode; a tick
    /// that would make 21 is reverted.
    /// </summary>
    private const int LimitMaxChosenCountInChooseMode = 20;
    /// <summary>
    /// Cap used by the browse-mode toggle-all button, high enough that it rarely stops the loop in
    /// ModifyAllSections.
    /// </summary>
    private const int LimitMaxChosenCountInBrowseMode = 999;

    /// <summary>
    /// Values for _previousTarget, telling UpdatePreviousState which level the Previous button
    /// returns to.
    /// </summary>
    private const int BackToBrowseMode = 0;
    private const int BackToPublisher = 1;
    private const int BackToSubject = 2;
    private const int BackToBookVolume = 3;
    private const int BackToSection1St = 4;
    /// <summary>
    /// Values for _currentMode; several button handlers return early unless the mode matches.
    /// </summary>
    private const int ModeBrowse = 1;
    private const int ModeChoose = 2;

    private int _previousTarget = BackToBrowseMode;
    private int _currentMode = ModeBrowse;
    private Publisher _currentPublisher;
    private Subject _currentSubject;
    private BookVolume _currentBookVolume;
    private Section _currentSection;
    /// <summary>
    /// World Y of the top panel recorded on first enable; MoveTopPanelDown always animates back to
    /// this value.
    /// </summary>
    private float _initPanelTopY;

    /// <summary>
    /// Working set of section ids that will be sent as the doing sections; reloaded from
    /// PublisherDataManager when entering choose mode and on every ShowAlreadyChosen.
    /// </summary>
    private List<int> _chosenSectionIds = new List<int>();
    /// <summary>
    /// Ids ticked during the current choose-mode session; its count drives the added-number badge
    /// and whether the confirm button is visible.
    /// </summary>
    private readonly List<int> _addedSectionIds = new List<int>();

    private ListViewVertical _vListView;
    private ListViewHorizontal _hListView;
    
    /// <summary>
    /// Closes the hint panel that ShowAlreadyChosen opens when there are no chosen sections.
    /// </summary>
    public void HideHintModel()
    {
        hintModal.SetActive(false);
    }
    
    /// <summary>
    /// The list views and button bindings are created only on the first enable, so listeners are
    /// not stacked on re-enable. Each enable then reloads data under a loading modal. With no
    /// cached data, it loads everything and builds browse mode from scratch. Otherwise, it only
    /// refreshes the doing sections and redraws them. Errors become a tip, and the modal is hidden
    /// in every case.
    /// </summary>
    private async void OnEnable()
    {
        if (_vListView == null)
        {
            _vListView = gameObject.AddComponent<ListViewVertical>();
            _vListView.SetListViewContainer(vListViewContainer);

            _hListView = gameObject.AddComponent<ListViewHorizontal>();
            _hListView.SetListViewContainer(hListViewContainer);

            BindEvents();
            _initPanelTopY = panelTop.transform.position.y;
        }

        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes,
            I2.Loc.ScriptLocalization.Get("ContentChoose/Tip/RefreshData"), ModalFactory.HasProgress.No, 1.0f);
        try
        {
            if (!Singleton<PublisherDataManager>.Instance.HasData())
            {
                await Singleton<PublisherDataManager>.Instance.RefreshAll();
                ToBrowseMode();
            }
            else
            {
                await Singleton<PublisherDataManager>.Instance.RefreshDoingSections();
                ShowAlreadyChosen();
            }
        }
        catch (Exception err)
        {
            Singleton<ModalFactory>.Instance.ShowTip($"{err.Message}");
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
        }

        // Registers the map back button handler on every enable, after loading finishes.
        OnMapBackReceiver();
    }

    private void BindEvents()
    {
        // The mode guards make repeated clicks harmless: Choose Content does nothing once already
        // in choose mode, and the select-all pair works only in choose mode.
        btnChooseContent.onClick.AddListener(() =>
        {
            if (_currentMode == ModeChoose) return;
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickChooseContent(), AnalyticsLoggerConfig.All);
            PlaySelectButtonAudio();
            ToChooseMode();
        });
        
        btnSelectAll.onClick.AddListener(() =>
        {
            if (_currentMode != ModeChoose) return;
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickSelectAll());
            PlaySelectButtonAudio();
            ModifyAllSectionsChooseMode(true);
        });

        btnDeSelectAll.onClick.AddListener(() =>
        {
            if (_currentMode != ModeChoose) return;
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickUnSelectAll());
            PlaySelectButtonAudio();
            ModifyAllSectionsChooseMode(false);
        });
        
        // The browse-mode toggle has no mode guard here; ModifyAllSectionsBrowseMode returns
        // unless its button is active, and AdjustBtnSelectAllBrowseMode shows that button only in
        // browse mode.
        btnSelectAllBrowseMode.onClick.AddListener(() =>
        {
            ModifyAllSectionsBrowseMode();
            PlaySelectButtonAudio();
        });
    }

    private void PlaySelectButtonAudio()
    {
        Singleton<AudioController>.Instance.PlayContentSelectSound();
    }

    /// <summary>
    /// Rebuilds the vertical list with the server's current doing sections as browse-mode items. It
    /// also resets _chosenSectionIds from them, discarding unsaved edits. The search block is
    /// hidden before the size update so the list gets the full panel height.
    /// </summary>
    private void ShowAlreadyChosen()
    {
        blockSearch.SetActive(false);
        _vListView.ClearList();
        _vListView.SetOnAddedEvent(OnShowModeSectionAdded);
        UpdateListViewVerticalContainerSize(_vListView);
        List<Section> chosenSections = Singleton<PublisherDataManager>.Instance.GetDoingSections();
        _chosenSectionIds = chosenSections.Select((s) => s.id).ToList();
        
        // An empty selection shows the hint modal instead of an empty list.
        if (chosenSections.Count == 0)
        {
            ShowHintModal();
        }
        else
        {
            foreach (Section section in chosenSections)
            {
                _vListView.AddToList("Prefabs/ContentChoose/BlockSection", section);
            }    
        }
        AdjustBtnSelectAllBrowseMode();
    }

    /// <summary>
    /// Restores browse mode before leaving, so the screen is in its default state the next time it
    /// opens.
    /// </summary>
    private void LeaveScreen()
    {
        ToBrowseMode();
        Singleton<ScenesController>.Instance.BackToPreviousScreen();
    }

    private void ShowHintModal()
    {
        hintModal.SetActive(true);
    }
    
    /// <summary>
    /// Resets the screen to browse mode: hides the path and publisher panels, shows Choose Content
    /// and an OK confirm, and slides the top panel back down. The confirm button is rebound to OK,
    /// which runs the map menu's current back command. Search listeners are removed so typing does
    /// nothing in this mode. The added counter is reset, and the chosen list is redrawn.
    /// </summary>
    private void ToBrowseMode()
    {
        _currentMode = ModeBrowse;
        HideChooseAllSectionButton();
        panelCurrentPath.SetActive(false);
        panelPublishers.SetActive(false);
        btnChooseContent.gameObject.SetActive(true);

        btnConfirm.gameObject.SetActive(true);
        btnPrevious.gameObject.SetActive(false);

        MoveTopPanelDown();

        btnConfirm.button.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Global/OK");
        btnConfirm.button.onClick.RemoveAllListeners();
        btnConfirm.button.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickOk());
            Singleton<AudioController>.Instance.PlayContentDecideSound();
            Singleton<MapMenu>.Instance.BackCommandCurrentInvoke();
        });

        inputSearch.onValueChanged.RemoveAllListeners();
        inputSearch.text = string.Empty;
        btnSearch.onClick.RemoveAllListeners();
        
        blockBetween.SetActive(true);
        blockAddedNumber.SetActive(false);
        txtAddedNumber.text = "0";
        ShowAlreadyChosen();
    }

    /// <summary>
    /// Enters choose mode with a fresh copy of the server's doing sections and an empty added set.
    /// Confirm is rebound to the save path but hidden until something is added.
    /// </summary>
    private async void ToChooseMode() 
    {
        _currentMode = ModeChoose;
        _previousTarget = BackToBrowseMode;

        btnConfirm.button.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Global/Update");
        btnConfirm.gameObject.SetActive(false);

        btnPrevious.gameObject.SetActive(true);

        btnSearch.onClick.RemoveAllListeners();
        btnSearch.onClick.AddListener(OnSearchBtnClicked);
        
        inputSearch.onValueChanged.RemoveAllListeners();
        inputSearch.onValueChanged.AddListener(OnSearchTextChanges);
        
        btnConfirm.button.onClick.RemoveAllListeners();
        btnConfirm.button.onClick.AddListener(CheckQuitMissionAndSetDoingSectionId);

        _chosenSectionIds = Singleton<PublisherDataManager>.Instance.GetDoingSections().Select((s) => s.id).ToList();
        _addedSectionIds.Clear();
        
        try
        {
            // The 0.3 second wait matches the top panel animation duration, so the publisher panel
            // appears after the slide finishes.
            MoveTopPanelUp();
            _vListView.ClearList();
            await UniTask.Delay(TimeSpan.FromSeconds(0.3f));
            panelPublishers.SetActive(true);
            blockCurrentPublisher.SetActive(false);
            blockCurrentSubject.SetActive(false);
            blockCurrentBookVolume.SetActive(false);
            panelCurrentPath.SetActive(true);
            
            btnChooseContent.gameObject.SetActive(false);

            AdjustBtnSelectAllBrowseMode();
            RefreshPublisherList();
        }
        catch (Exception err)
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
            Singleton<ModalFactory>.Instance.ShowTip($"{err}");
        }
    }

    /// <summary>
    /// The two-argument Vector3 constructor sets z to 0, so only x is kept from the current
    /// position.
    /// </summary>
    private void ChangePanelTopY(float positionY)
    {
        panelTop.transform.position = new Vector3(panelTop.transform.position.x, positionY);
    }

    /// <summary>
    /// Raises the panel by 70% of its rect height, scaled to screen units by the canvas scale. For
    /// example, height 200 at scale 1.5 moves it up 200 × 0.7 × 1.5 = 210 over 0.3 seconds.
    /// </summary>
    private void MoveTopPanelUp()
    {
        Vector3 ePosition = panelTop.transform.position;
        float current = ePosition.y;
        float target = ePosition.y + panelTop.GetComponent<RectTransform>().rect.height * 0.7f * UIUtil.GetCanvasScale().y;

        Singleton<AnimationUtil>.Instance.AnimateChange(current, target, 0.3f, ChangePanelTopY);
    }

    private void MoveTopPanelDown()
    {
        float current = panelTop.transform.position.y;
        float target = _initPanelTopY;

        Singleton<AnimationUtil>.Instance.AnimateChange(current, target, 0.3f, ChangePanelTopY);
    }

    /// <summary>
    /// Saving the selection requires no mission in progress. If one is running, the user must
    /// confirm giving it up, and only the Yes path continues to the save.
    /// </summary>
    private void CheckQuitMissionAndSetDoingSectionId()
    {
        Singleton<AudioController>.Instance.PlayContentDecideSound();
        if (Singleton<MissionCenter>.Instance.HasOngoingMission())
        {
            Singleton<ModalFactory>.Instance.ShowConfirm(Modal.ConfirmType.YesNo, 
                I2.Loc.ScriptLocalization.Get("Mission/Confirm/QuitMissionToChooseContent"), GiveUpMissionBeforeChoose);
        }
        else
        {
            DoSetDoingSectionId();    
        }
    }

    /// <summary>
    /// If quitting the mission fails, the loading modal is closed here and the save is skipped. On
    /// success, the modal stays open until DoSetDoingSectionId's finally hides it.
    /// </summary>
    private async void GiveUpMissionBeforeChoose()
    {
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
        try
        {
            await Singleton<MissionCenter>.Instance.QuitCurrentMission();
        }
        catch (Exception ex)
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();
            Singleton<ModalFactory>.Instance.ShowTip($"{ex.Message}");
            return;
        }

        DoSetDoingSectionId();
    }
    
    /// <summary>
    /// Uploads _chosenSectionIds, then re-reads the doing sections so ToBrowseMode redraws from the
    /// server's state. On failure the screen stays where it was with the local edits intact.
    /// </summary>
    private async void DoSetDoingSectionId()
    {
        Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickUpdate());
        HideChooseAllSectionButton();
        Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");

        try
        {
            await Singleton<PublisherDataManager>.Instance.UpdateDoingSections(_chosenSectionIds);
            await Singleton<PublisherDataManager>.Instance.RefreshDoingSections();
            Singleton<ModalFactory>.Instance.ShowMessage(I2.Loc.ScriptLocalization.Get("ContentChoose/Tip/Success"));
            ToBrowseMode();
        }
        catch (Exception ex)
        {
            Singleton<ModalFactory>.Instance.ShowTip($"{ex.Message}");
        }
        finally
        {
            Singleton<ModalFactory>.Instance.HideLoadingModal();    
        }
    }

    /// <summary>
    /// Rebinds the Previous button for the given level. It first clears its listeners, then adds
    /// the click sound, then adds the level's back action. Confirm is hidden, then shown again when
    /// the current session has added sections. Each back action also re-shows confirm after
    /// navigating, because list refreshes and UpdatePreviousState calls made while items are added
    /// hide it again.
    /// </summary>
    private void UpdatePreviousState(int backTo)
    {
        _previousTarget = backTo;

        btnPrevious.gameObject.SetActive(true);
        btnPrevious.onClick.RemoveAllListeners();
        btnConfirm.gameObject.SetActive(false);
        btnPrevious.onClick.AddListener(PlaySelectButtonAudio);

        switch (_previousTarget)
        {
            // From the publisher list, Previous leaves choose mode entirely; unsaved ticks are
            // dropped when ToBrowseMode reloads the chosen list.
            case BackToBrowseMode:
                btnPrevious.onClick.AddListener(() =>
                {
                    Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickPrevious());
                    txtCurrentPublisher.text = "";
                    blockCurrentPublisher.SetActive(false);
                    _currentPublisher = null;
                    ToBrowseMode();
                });
                break;
            // Back from the subject list: the vertical list is cleared, the publisher row is
            // rebuilt, and the panel slides up again to make room for it.
            case BackToPublisher:
                btnPrevious.onClick.AddListener(() =>
                {
                    Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickPrevious());
                    txtCurrentPublisher.text = "";
                    blockCurrentPublisher.SetActive(false);
                    _currentPublisher = null;
                    MoveTopPanelUp();
                    RefreshPublisherList();
                    _vListView.ClearList();
                    if (_addedSectionIds.Count > 0)
                    {
                        btnConfirm.gameObject.SetActive(true);
                    }
                });
                if (_addedSectionIds.Count > 0)
                {
                    btnConfirm.gameObject.SetActive(true);
                }
                break;

            case BackToSubject:
                btnPrevious.onClick.AddListener(() =>
                {
                    Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickPrevious());
                    txtCurrentSubject.text = "";
                    blockCurrentSubject.SetActive(false);
                    _currentSubject = null;
                    // Relies on _currentPublisher still being set; it is only cleared by the
                    // publisher-level back action.
                    RefreshSubjects(_currentPublisher.subjects);

                    if (_addedSectionIds.Count > 0)
                    {
                        btnConfirm.gameObject.SetActive(true);
                    }
                });
                if (_addedSectionIds.Count > 0)
                {
                    btnConfirm.gameObject.SetActive(true);
                }
                break;
            
            case BackToBookVolume:
                btnPrevious.onClick.AddListener(() =>
                {
                    Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickPrevious());
                    txtCurrentBookVolume.text = "";
                    blockCurrentBookVolume.SetActive(false);
                    _currentBookVolume = null;
                    // Clearing the search text also fires OnSearchTextChanges, which can rebuild
                    // the section list before the book volumes replace it.
                    inputSearch.text = string.Empty;
                    RefreshBookVolumes(_currentSubject.bookVolumes);
                    if (_addedSectionIds.Count > 0)
                    {
                        btnConfirm.gameObject.SetActive(true);
                    }
                });
                if (_addedSectionIds.Count > 0)
                {
                    btnConfirm.gameObject.SetActive(true);
                }
                break;

            // Back from a nested section level to the book volume's top-level sections; clearing
            // _currentSection lets the rebuilt items bind Previous to the book volume level again.
            case BackToSection1St:
                btnPrevious.onClick.AddListener(() =>
                {
                    Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickPrevious());
                    _currentSection = null;
                    inputSearch.text = string.Empty;
                    RefreshSections(_currentBookVolume.sections);
                    if (_addedSectionIds.Count > 0)
                    {
                        btnConfirm.gameObject.SetActive(true);
                    }    
                });
                if (_addedSectionIds.Count > 0)
                {
                    btnConfirm.gameObject.SetActive(true);
                }
                break;
        }
    }

    /// <summary>
    /// Shared list rebuild. The added-item callback is set before items are added so each created
    /// prefab is configured by it. Vertical lists are resized and switched to one or two columns.
    /// Prefabs are loaded from the ContentChoose prefab folder by name.
    /// </summary>
    private void RefreshList(ListView targetListView, string prefabName, bool isTwoColumn, IEnumerable items,
        ListView.OnItemAdded onAdded)
    {
        string pathPrefix = "Prefabs/ContentChoose/";
        string path = pathPrefix + prefabName;

        // reset list
        targetListView.ClearList();
        targetListView.SetOnAddedEvent(onAdded);
        if (targetListView is ListViewVertical listViewVertical)
        {
            UpdateListViewVerticalContainerSize(listViewVertical);
            listViewVertical.SetTwoColumnMode(isTwoColumn);
        }

        foreach (object item in items)
        {
            targetListView.AddToList(path, item);
        }

        HideChooseAllSectionButton();
    }

    /// <summary>
    /// Only owned publishers are listed, in the horizontal list.
    /// </summary>
    private void RefreshPublisherList()
    {
        blockSearch.SetActive(false);
        RefreshList(
            _hListView,
            "BlockPublisher", false,
            Singleton<PublisherDataManager>.Instance.AllPublishers().FindAll(p => p.IsOwned()),
            OnPublisherAdded);
    }

    /// <summary>
    /// Subjects use the two-column layout; only owned ones are listed.
    /// </summary>
    private void RefreshSubjects(List<Subject> subjects)
    {
        blockSearch.SetActive(false);
        RefreshList(
            _vListView,
            "BlockSubject", true,
            subjects.FindAll(s => s.IsOwned()),
            OnSubjectAdded);
    }

    private void RefreshBookVolumes(List<BookVolume> bookVolumes)
    {
        blockSearch.SetActive(false);
        RefreshList(
            _vListView,
            "BlockChapter", false,
            bookVolumes.FindAll(b => b.IsOwned()),
            OnBookVolumeAdded);
    }

    /// <summary>
    /// Builds the choose-mode section list. Sections chosen before this session are skipped unless
    /// ticked in this session, so existing choices don't reappear but new ticks can still be
    /// undone. Sections that are not owned are skipped. Leaf sections without questions are
    /// skipped. Parents use the chapter prefab and open deeper levels. The search box and Select
    /// All appear only when no section in the input has children.
    /// </summary>
    private void RefreshSections(List<Section> sections)
    {
        _vListView.ClearList();
        _vListView.SetOnAddedEvent(OnChooseModeSectionAdded);
        // Computed over the unfiltered list and before resizing, so the list height already
        // accounts for the search block.
        bool isLastLevel = sections.All(s => !s.HasChildren());
        blockSearch.SetActive(isLastLevel);
        UpdateListViewVerticalContainerSize(_vListView);

        foreach (Section s in sections)
        {
            if (_chosenSectionIds.Contains(s.id) && !_addedSectionIds.Contains(s.id))
                continue;

            if (!s.IsOwned())
                continue;

            if (!s.HasChildren() && !Singleton<PublisherDataManager>.Instance.HasQuestionInSection(s.id))
                continue;

            string prefabName = s.HasChildren() ? "BlockChapter" : "BlockSection";
            string path = $"Prefabs/ContentChoose/{prefabName}";
            _vListView.AddToList(path, s);
            if (s.HasChildren()) isLastLevel = false;
        }

        btnSelectAll.gameObject.SetActive(isLastLevel);
        btnDeSelectAll.gameObject.SetActive(false);
    }

    /// <summary>
    /// The bottom list panel loses the search block's height when search is visible. For example, a
    /// 900 high content panel with a 100 high search block gives 800. The list view itself is still
    /// given the full panel height.
    /// </summary>
    private void UpdateListViewVerticalContainerSize(ListViewVertical vListView)
    {
        var rtf = (RectTransform)panelContent.transform;
        var rtfSearch = (RectTransform)blockSearch.transform;
        var rtfListBottom = (RectTransform)panelListBottom.transform;
        Rect rect = rtf.rect;
        float width = rect.width;
        float height = blockSearch.activeSelf ? rect.height - rtfSearch.rect.height : rect.height;

        rtfListBottom.sizeDelta = new Vector2(width, height);

        vListView.UpdateContainerSize(width, rect.height);
    }

    /// <summary>
    /// Configures one publisher button. Clicking it stores the publisher, resets the subject and
    /// volume breadcrumbs, and fetches children when the publisher reports NeedRefresh. It then
    /// shows its subjects and clears the publisher row. Previous is then bound to return to the
    /// publisher list.
    /// </summary>
    private void OnPublisherAdded(GameObject obj, object data, int order)
    {
        var publisher = (Publisher) data;

        // set title
        obj.GetComponentInChildren<Text>().text = publisher.name;

        // add click handler
        obj.GetComponentInChildren<Button>().onClick.AddListener(async () =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.SelectPublisher(order));
            PlaySelectButtonAudio();
            _currentPublisher = publisher;
            blockCurrentPublisher.SetActive(true);
            txtCurrentPublisher.text = publisher.name;

            // subject part might not open this time
            txtCurrentSubject.text = "";
            blockCurrentSubject.SetActive(false);
            txtCurrentBookVolume.text = "";
            blockCurrentBookVolume.SetActive(false);

            // With no catch, a failed child fetch only hides the modal; the subject list is not
            // rebuilt and the later steps are skipped.
            if (publisher.NeedRefresh)
            {
                try
                {
                    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
                    await publisher.RefreshChildren();
                    RefreshSubjects(publisher.subjects);
                }
                finally
                {
                    Singleton<ModalFactory>.Instance.HideLoadingModal();
                }
            }
            else
            {
                RefreshSubjects(publisher.subjects);
            }

            MoveTopPanelDown();

            _hListView.ClearList();

            UpdatePreviousState(BackToPublisher);
            HideChooseAllSectionButton();
        });

        // Runs for every publisher added, leaving Previous pointed at browse mode while the
        // publisher row is shown.
        UpdatePreviousState(BackToBrowseMode);
    }

    /// <summary>
    /// Configures one subject button. Clicking it stores the subject, shows its name in the path,
    /// loads its book volumes when needed, and binds Previous to the subject list. Each added
    /// subject slides in from the left.
    /// </summary>
    private void OnSubjectAdded(GameObject obj, object data, int order)
    {
        var subject = (Subject) data;
        // set title
        obj.GetComponentInChildren<Text>().text = subject.name;

        // add click handler
        obj.GetComponentInChildren<Button>().onClick.AddListener(async () =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.SelectSubject(order));
            PlaySelectButtonAudio();
            _currentSubject = subject;
            blockCurrentSubject.SetActive(true);
            txtCurrentSubject.text = subject.name;

            // bookVolume part might not open this time
            blockCurrentBookVolume.SetActive(false);
            txtCurrentBookVolume.text = "";
            if (subject.NeedRefresh)
            {
                try
                {
                    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
                    await subject.RefreshChildren();
                    RefreshBookVolumes(subject.bookVolumes);
                }
                finally
                {
                    Singleton<ModalFactory>.Instance.HideLoadingModal();
                }
            }
            else
            {
                RefreshBookVolumes(subject.bookVolumes);
            }

            UpdatePreviousState(BackToSubject);
        });

        UpdatePreviousState(BackToPublisher);
        Singleton<AnimationUtil>.Instance.SlideIn(obj, 100f, 0.3f, AnimationUtil.LeftDirection);
    }

    /// <summary>
    /// Configures one book volume button. Clicking it stores the volume, loads its sections when
    /// needed, shows them, and binds Previous back to the volume list. Items slide in from
    /// alternating sides by their order.
    /// </summary>
    private void OnBookVolumeAdded(GameObject obj, object data, int order)
    {
        var bv = (BookVolume) data;
        // set title
        obj.GetComponentInChildren<Text>().text = bv.name;

        // add click handler
        obj.GetComponentInChildren<Button>().onClick.AddListener(async () =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.SelectBookVolume(order));
            
            PlaySelectButtonAudio();

            // will go into
            _currentBookVolume = bv;
            blockCurrentBookVolume.SetActive(true);
            txtCurrentBookVolume.text = bv.name;
            if (bv.NeedRefresh)
            {
                try
                {
                    Singleton<ModalFactory>.Instance.ShowLoadingModal(ModalFactory.HasBackground.Yes, "");
                    await bv.RefreshChildren();
                    RefreshSections(bv.sections);
                }
                finally
                {
                    Singleton<ModalFactory>.Instance.HideLoadingModal();
                }
            }
            else
            {
                RefreshSections(bv.sections);
            }
            
            UpdatePreviousState(BackToBookVolume);
        });

        UpdatePreviousState(BackToSubject);
        AnimationCrossSlideIn(obj, order);
    }

    /// <summary>
    /// Configures one choose-mode section item. A parent opens its children. RefreshSections runs
    /// before UpdatePreviousState(BackToSection1St), so that binding overrides the BackToBookVolume
    /// ones made while the children are added. _currentSection is set only afterwards.
    /// </summary>
    private void OnChooseModeSectionAdded(GameObject obj, object data, int order)
    {
        Section section = (Section) data;
        SectionItem item = obj.GetComponent<SectionItem>();
        item.SetSection(section, false, isChecked =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.SelectSection(order));
            PlaySelectButtonAudio();
            if (section.HasChildren())
            {
                RefreshSections(section.sections);
                UpdatePreviousState(BackToSection1St);
                _currentSection = section;
            }
            else
            {
                // The value returned by ToggleCheck is used as the new checked state.
                bool isSect = item.ToggleCheck();
                // Checks the cap after ticking. With 20 already chosen, 20 + 1 > 20, so the tick
                // is undone and a tip is shown.
                if (isSect && _chosenSectionIds.Count + 1 > LimitMaxChosenCountInChooseMode)
                {
                    item.ToggleCheck();
                    Singleton<ModalFactory>.Instance.ShowTip(
                        I2.Loc.ScriptLocalization.Get("ContentChoose/Tip/OverLimitMaxSection"));
                    return;
                }

                SetSectionChecked(section, isSect);
            }
        });

        // At the first section level _currentSection is null, so Previous returns to the book
        // volume list.
        if (_currentSection == null)
        {
            UpdatePreviousState(BackToBookVolume);
        }

        // Leaf items start ticked when their id is already in the working set, for example after
        // returning from a deeper level.
        if (!section.HasChildren())
        {
            item.SetChecked(_chosenSectionIds.Contains(section.id));
        }

        AnimationCrossSlideIn(obj, order);
    }
    
    /// <summary>
    /// Configures one browse-mode item for an already-chosen section. Unticking or reticking edits
    /// _chosenSectionIds without a cap. It then turns the confirm button into Update, wired through
    /// the mission check, and refreshes the browse-mode toggle label.
    /// </summary>
    private void OnShowModeSectionAdded(GameObject obj, object data, int order)
    {
        Section section = (Section) data;
        SectionItem item = obj.GetComponent<SectionItem>();
        item.SetSection(section, true, isChecked =>
        {
            PlaySelectButtonAudio();
            bool isSect = item.ToggleCheck();
            SetSectionChecked(section, isSect);

            btnConfirm.button.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Global/Update");
            btnConfirm.button.onClick.RemoveAllListeners();
            btnConfirm.button.onClick.AddListener(CheckQuitMissionAndSetDoingSectionId);
            AdjustBtnSelectAllBrowseMode();
        });

        AnimationCrossSlideIn(obj, order);
    }

    /// <summary>
    /// Case-insensitive substring filter over the current nested section's children, or else the
    /// book volume's top sections. An empty query or no volume does nothing. The results go through
    /// RefreshSections, so its ownership and question filters still apply.
    /// </summary>
    private void OnSearchBtnClicked()
    {
        PlaySelectButtonAudio();
        
        string searchText = inputSearch.text;
        if (string.IsNullOrEmpty(searchText)) return;
        
        searchText = searchText.ToLower();
        
        if (_currentBookVolume == null) return;

        List<Section> results = (_currentSection != null && _currentSection.HasChildren()
                ? _currentSection.sections
                : _currentBookVolume.sections)
            .Where((s) => s.name.ToLower().Contains(searchText)).ToList();
        
        RefreshSections(results);
    }
    
    /// <summary>
    /// Only clearing the search box acts here: it restores the unfiltered list for the same level
    /// the search used. Typing does not filter until the search button is pressed.
    /// </summary>
    private void OnSearchTextChanges(string value)
    {
        if (!string.IsNullOrEmpty(value)) return;
        if (_currentBookVolume == null) return;

        List<Section> results = _currentSection != null && _currentSection.HasChildren()
            ? _currentSection.sections
            : _currentBookVolume.sections;
        
        RefreshSections(results);
    }

    /// <summary>
    /// Order 0, 2, 4 slide in from the right and 1, 3, 5 from the left, giving a staggered look.
    /// </summary>
    private static void AnimationCrossSlideIn(GameObject obj, int order)
    {
        // slide in from x axis right to left
        // orderIsEven default direction is Right, odd to Left
        int direction= order % 2 == 0 ? AnimationUtil.RightDirection : AnimationUtil.LeftDirection;
        Singleton<AnimationUtil>.Instance.SlideIn(obj, 100f, 0.3f, direction);
    }

    /// <summary>
    /// Keeps _chosenSectionIds in step with a tick or untick. In browse mode that is all it does.
    /// In choose mode it also updates the added counter and the Select All / Deselect All pair.
    /// Deselect appears only when every item in the list is ticked; a mixed list, an all-unticked
    /// list, or an empty list shows Select All.
    /// </summary>
    private void SetSectionChecked(Section section, bool isChecked)
    {
        if (isChecked)
        {
            _chosenSectionIds.Add(section.id);
        }
        else if (_chosenSectionIds.Contains(section.id))
        {
            _chosenSectionIds.Remove(section.id);
        }

        if (_currentMode == ModeBrowse)
        {
            return;
        }

        UpdateAddedNumber(section.id, isChecked);
        
        // BtnChooseAll logic
        bool isAllItemGot = true;
        bool isAllItemLose = true;
        
        foreach (SectionItem section1 in vListViewContainer.GetComponentsInChildren<SectionItem>())
        {
            if (section1.GetChecked())
                isAllItemLose = false;
            if (!section1.GetChecked())
                isAllItemGot = false;
        }
        if (isAllItemGot)
            BtnChooseAllVisibility(false);
        if (isAllItemLose)
            BtnChooseAllVisibility(true);
        if (!isAllItemGot && !isAllItemLose)
            BtnChooseAllVisibility(true);
    }

    /// <summary>
    /// Updates the added set and the badge. With a count of zero, the spacer block replaces the
    /// badge and confirm is hidden, since there is nothing new to save.
    /// </summary>
    private void UpdateAddedNumber(int sectionId, bool isChecked)
    {
        if (isChecked)
        {
            _addedSectionIds.Add(sectionId);
        }
        else if (_addedSectionIds.Contains(sectionId))
        {
            _addedSectionIds.Remove(sectionId);
        }

        if (_addedSectionIds.Count == 0)
        {
            txtAddedNumber.text = "0";
            blockBetween.SetActive(true);
            blockAddedNumber.SetActive(false);
            btnConfirm.gameObject.SetActive(false);
        }
        else
        {
            blockBetween.SetActive(false);
            blockAddedNumber.SetActive(true);
            txtAddedNumber.text = _addedSectionIds.Count.ToString();
            btnConfirm.gameObject.SetActive(true);
        }
    }



    /// <summary>
    /// Exactly one of Select All or Deselect All is visible after this call.
    /// </summary>
    private void BtnChooseAllVisibility(bool showSelectAll)
    {
        btnSelectAll.gameObject.SetActive(showSelectAll);
        btnDeSelectAll.gameObject.SetActive(!showSelectAll);
    }

    private void HideChooseAllSectionButton()
    {
        btnSelectAll.gameObject.SetActive(false);
        btnDeSelectAll.gameObject.SetActive(false);
    }

    /// <summary>
    /// The browse-mode toggle appears only in browse mode, with no ongoing mission and at least one
    /// item listed. Its label shows Deselect All when the chosen count equals the number of listed
    /// items.
    /// </summary>
    private void AdjustBtnSelectAllBrowseMode()
    {
        btnSelectAllBrowseMode.gameObject.SetActive(false);
        if (_currentMode != ModeBrowse || Singleton<MissionCenter>.Instance.HasOngoingMission() || !HasSectionItem())
            return;
        
        string key = IsSelectCurrentAllItem() ? "Global/DeselectAll" : "SelectAll";
        btnSelectAllBrowseMode.gameObject.SetActive(true);
        btnSelectAllBrowseMode.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get(key);
    }

    /// <summary>
    /// The guards ignore a press when the opposite button is the one shown, so Select All acts only
    /// while it is visible and likewise for Deselect All.
    /// </summary>
    private void ModifyAllSectionsChooseMode(bool isSelectAll)
    {
        if (isSelectAll && btnDeSelectAll.gameObject.activeInHierarchy)
            return;
        
        if (!isSelectAll && btnSelectAll.gameObject.activeInHierarchy)
            return;
        
        ModifyAllSections(isSelectAll, LimitMaxChosenCountInChooseMode);
        BtnChooseAllVisibility(!isSelectAll);
    }

    /// <summary>
    /// Flips every listed item: all are unticked if the counts match, otherwise all are ticked. The
    /// confirm button is then rebound to save directly without the mission check; the toggle is
    /// only shown when no mission is ongoing.
    /// </summary>
    private void ModifyAllSectionsBrowseMode()
    {
        if (!btnSelectAllBrowseMode.gameObject.activeInHierarchy)
            return;
        
        ModifyAllSections(!IsSelectCurrentAllItem(), LimitMaxChosenCountInBrowseMode);
        btnConfirm.button.GetComponentInChildren<Text>().text = I2.Loc.ScriptLocalization.Get("Global/Update");
        btnConfirm.button.onClick.RemoveAllListeners();
        btnConfirm.button.onClick.AddListener(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickUpdate());
            DoSetDoingSectionId();
        });
        AdjustBtnSelectAllBrowseMode();
    }

    /// <summary>
    /// Compares counts only, not the ids themselves.
    /// </summary>
    private bool IsSelectCurrentAllItem()
    {
        return _chosenSectionIds.Count ==  vListViewContainer.GetComponentsInChildren<SectionItem>().Length;
    }

    private bool HasSectionItem()
    {
        return vListViewContainer.GetComponentsInChildren<SectionItem>().Length != 0;
    }

    /// <summary>
    /// Applies a select or deselect to every listed item and skips items already in the target
    /// state. Selecting stops at the cap with a tip and keeps the items ticked so far. For example,
    /// with 18 chosen and 5 unticked items at a cap of 20, two are added and the third stops the
    /// loop. In choose mode, the added counter follows each change.
    /// </summary>
    private void ModifyAllSections(bool isSelectAll, int maxChosenCount)
    {
        foreach (SectionItem section in vListViewContainer.GetComponentsInChildren<SectionItem>())
        {
            int sectionId = section.Section.id;
            if (isSelectAll && _chosenSectionIds.Contains(sectionId))
                continue;
            if (!isSelectAll && !_chosenSectionIds.Contains(sectionId))
                continue;

            if (isSelectAll && !_chosenSectionIds.Contains(sectionId))
            {
                if (_chosenSectionIds.Count + 1 > maxChosenCount)
                {
                    Singleton<ModalFactory>.Instance.ShowTip(
                        I2.Loc.ScriptLocalization.Get("ContentChoose/Tip/OverLimitMaxSection"));
                    return;
                }

                _chosenSectionIds.Add(sectionId);
                if (_currentMode == ModeChoose)
                {
                    if (!_addedSectionIds.Contains(sectionId))
                        UpdateAddedNumber(sectionId, true);
                }
            }

            if (!isSelectAll && _chosenSectionIds.Contains(sectionId))
            {
                _chosenSectionIds.Remove(sectionId);
                if (_currentMode == ModeChoose)
                {
                    if (_addedSectionIds.Contains(sectionId))
                        UpdateAddedNumber(sectionId, false);
                }
            }

            section.SetChecked(isSelectAll);
        }
    }
    
    /// <summary>
    /// Each registration hands the map menu a handler that logs the event, plays the sound, and
    /// leaves through LeaveScreen.
    /// </summary>
    private void OnMapBackReceiver()
    {
        Singleton<MapMenu>.Instance.OnBackReceiver(() =>
        {
            Singleton<AnalyticsManager>.Instance.Log(ChooseContentEvents.ClickBack());
            PlaySelectButtonAudio();
            LeaveScreen();
        });
    }
}
