/*
 * Controls the campaign world map. It switches between an overview of all battlegrounds and a
 * focused view of one territory, keeps the previous/next buttons, name header and card list in
 * step with the selection, and opens the checkpoint battle alert. Awake loads the last viewed and
 * last known highest territory from session storage, Start picks the first view from them, and
 * OnDestroy writes them back for the next visit. _currentIndex is -1 in overview mode; the
 * previous and next buttons keep it between 0 and the highest unlocked index. Every selection
 * change fires OnTerritorySelectedEvent.
 */
using System;
using System.Collections.Generic;

using TCG.SceneLoading;
using TCG.Effects;
using TCG.Model;
using TCG.Tutorial;
using TCG.UI;
using TCG.UI.WorldMap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using StorageHelpers;
using Invoker;
using TCG.Utilities;
using IXBERO.Localization;
using IXBERO.AlertSystem;

namespace TCG.Controller
{
  public class MapViewDirector : MonoBehaviour
  {
    private const string LastViewedTerritoryKey = "LastViewedTerritory";
    private const string LastKnownHighestTerritoryKey = "LastKnownHighestTerritory";

    public event Action<int> OnTerritorySelectedEvent;

    // In-memory backing variable remembering the previous session's viewport position
    private int _lastViewedTerritory;

    // In-memory backing variable remembering whether the player has encountered a new checkpoint
    // in the previous session
    private int _lastKnownHighestTerritory;

    /// <summary>
    /// The checkpoint alert this map last opened. It is kept so that its next/previous handlers can
    /// be removed before another alert is shown.
    /// </summary>
    private CheckpointAlert _currentAlert;

    #region Inspector properties

    [SerializeField]
    private MapPresenter mapPresenter;

    /// <summary>
    /// Enabled only in overview mode, so map clicks register only while no territory is focused.
    /// </summary>
    [SerializeField]
    private Physics2DRaycaster clickRaycaster;

    [SerializeField]
    private CanvasGroupFader territoryUi;

    [SerializeField]
    private Button previousButton;

    [SerializeField]
    private Button nextButton;

    [SerializeField]
    private TextMeshProUGUI territoryNameHeader;

    [SerializeField]
    private CardsInTerritoryPresenter cardsInTerritory;

    #endregion

    private TutorialController _tutorialController;

    // The highest unlocked territory.
    private int _highestIndex = -1;

    /// <summary> The currently selected territory.  </summary>
    private int _currentIndex = -1;

    /// <summary>
    /// -1 while the map is in overview mode.
    /// </summary>
    public int CurrentTerritoryIndex
    {
      get { return _currentIndex; }
    }

    #region MonoBehaviour event handlers

    private void Awake()
    {
      _tutorialController = RootController.Instance.TutorialController;
      LoadSessionData();
    }

    private void OnDestroy()
    {
      SaveSessionData();
    }

    private void Start()
    {
      TerritoryData highestTerritory = RootController.Instance.CampaignController.GetHighestUnlockedTerritory();

      _highestIndex = highestTerritory.Index;

      // A negative value means nothing was stored, so the current highest territory is taken as
      // known and the first visit is not treated as a new unlock.
      if (_lastKnownHighestTerritory < 0)
        _lastKnownHighestTerritory = _highestIndex;

      // -2 is the default when the session has no stored value, so the first map visit opens fully
      // zoomed out. -1 means the last visit ended in overview mode.
      if (_lastViewedTerritory == -2)
      {
        EnableOverviewMode();
        mapPresenter.ZoomOutMaximally();
      }
      else if (_lastViewedTerritory == -1)
      {
        EnableOverviewMode();
      }
      else if (_highestIndex > _lastKnownHighestTerritory)
      {
        // A territory unlocked since the last visit takes priority over the last viewed one. For
        // example, with last known 2 and highest 3, territory 3 is focused and 3 is recorded as
        // known.
        _lastKnownHighestTerritory = _highestIndex;
        FocusOnTerritory(_lastKnownHighestTerritory);
      }
      else
      {
        FocusOnTerritory(_lastViewedTerritory);
      }
    }

    #endregion

    #region External API

    public MapPresenter MapPresenter
    {
      get { return mapPresenter; }
    }

    public void NavigateToTerritoryInOverviewMode(int territoryIndex, Vector2 viewportSpaceOffset = default(Vector2))
    {
      EnableOverviewMode();
      mapPresenter.NavigateToTerritoryInOverviewMode(territoryIndex, viewportSpaceOffset);
    }

    #endregion


    #region Event handlers

    public void OnTerritoryClicked(TerritoryPresenter presenter)
    {
      FocusOnTerritory(presenter.Index);
    }

    public void OnTerritoryClicked(int index)
    {
      FocusOnTerritory(index);
    }

    // Bound to Battle btn
    public void OnBattleButtonClicked()
    {
      // Indexes Territories with _currentIndex, so this needs a focused territory; in overview
      // mode the index is -1.
      CheckpointData checkpoint = RootController.Instance.CampaignController.Territories[_currentIndex].CurrentCheckpointData;
      BattlePlayer opponent = BattlePlayer.CreateOpponentForCheckpoint(checkpoint);

      // Show alert with checkpoint data
      if (_currentAlert == null || !_currentAlert.isActiveAndEnabled)
      {
        // An inactive earlier alert still has this director's handlers attached. They are removed
        // before a new alert subscribes again.
        if (_currentAlert != null)
        {
          _currentAlert.NextClickedEvent -= OnNextClickedInAlert;
          _currentAlert.PreviousClickedEvent -= OnPreviousClickedInAlert;
        }

        AlertController.Instance.Show<CheckpointAlert>((x) =>
        {
          _currentAlert = x;
          x.SetData(checkpoint, opponent, CurrentTerritoryName());
          x.NextClickedEvent += OnNextClickedInAlert;
          x.PreviousClickedEvent += OnPreviousClickedInAlert;          
        });
      }
      else
      {
        // An alert that is already open is refilled in place; this is how the alert's
        // next/previous buttons update the checkpoint it shows.
        _currentAlert.SetData(checkpoint, opponent, CurrentTerritoryName());
      }
    }

    public void OnPreviousClickedInAlert()
    {
      // Moves first, so the refreshed alert reads the checkpoint of the newly focused territory.
      OnPreviousClicked();
      OnBattleButtonClicked();
    }

    // Bound to previous button
    public void OnPreviousClicked()
    {
      if (_currentIndex > 0)
        FocusOnTerritory(_currentIndex - 1);

      // If tutorial should be shown, start it!
      StartCoroutine(ActionRoutine.InvokeActionNextFrame(() =>
      {
        // Checked one frame later through ActionRoutine, even when the index was already 0 and
        // nothing moved.
        if (_tutorialController.ShouldStartReplayBattlegroundsTutorial())
        {
          _tutorialController.StartReplayBattlegroundsTutorial();
        }
      }));
    }

    public void OnNextClickedInAlert()
    {
      OnNextClicked();
      OnBattleButtonClicked();
    }

    // Bound to next button
    public void OnNextClicked()
    {
      // Next never goes past the highest unlocked territory.
      if (_currentIndex < _highestIndex)
        FocusOnTerritory(_currentIndex + 1);
    }

    // Bound to back button
    public void OnBackClicked()
    {
      RegularLoader.LoadScene("Main");
    }

    // Bound to zoom out button
    public void OnZoomOutClicked()
    {
      EnableOverviewMode();
    }

    public void OnShowAllCardsClicked()
    {
      AlertController.Instance.Show<CardsInBattlegroundAlert>((alert) =>
      {
        // Territory indices start at 0, while the battleground number passed here and to
        // GetBattlegroundName starts at 1; index 0 is battleground 1.
        alert.SetData(_currentIndex+1);
      });
    }

    public Localization.RawString CurrentTerritoryName()
    {
      return CalrofenLocalizations.GetBattlegroundName(_currentIndex +1);
    }

    #endregion

    #region Session data load / save

    private void LoadSessionData()
    {
      Dictionary<string, object> sessionStorage = RootController.Instance.GetSessionStorage();
      // The defaults -2 and -1 mark missing values, which Start reads as a first visit and as no
      // known highest territory.
      _lastViewedTerritory = DictionaryField.Get(sessionStorage, -2, LastViewedTerritoryKey);
      _lastKnownHighestTerritory = DictionaryField.Get(sessionStorage, -1, LastKnownHighestTerritoryKey);
    }

    private void SaveSessionData()
    {
      Dictionary<string, object> sessionStorage = RootController.Instance.GetSessionStorage();
      // Runs from OnDestroy, so storage holds the map state at the moment the scene goes away.
      DictionaryField.Set(sessionStorage, LastViewedTerritoryKey, _lastViewedTerritory);
      DictionaryField.Set(sessionStorage, LastKnownHighestTerritoryKey, _lastKnownHighestTerritory);
    }

    #endregion
    #region Handling of territory selection

    private void EnableOverviewMode()
    {
      _currentIndex = -1;
      // The presenter receives the previously viewed territory before it is overwritten below.
      mapPresenter.EnableOverviewMode(_lastViewedTerritory);

      // The territory UI fades out only when leaving a focused territory; when already in overview
      // it is hidden at once.
      UpdateUi(false, _lastViewedTerritory >= 0);
      // Stores -1, so both the next FocusOnTerritory and the next session treat the map as being
      // in overview.
      _lastViewedTerritory = _currentIndex;

      EventTools.Fire(OnTerritorySelectedEvent, _currentIndex);
    }

    private void FocusOnTerritory(int territoryIndex)
    {
      _currentIndex = territoryIndex;
      mapPresenter.FocusOnTerritory(_currentIndex, _lastViewedTerritory);

      // The territory UI fades in only when coming from overview; moving between territories
      // updates it immediately.
      UpdateUi(true, _lastViewedTerritory < 0);
      _lastViewedTerritory = _currentIndex;

      EventTools.Fire(OnTerritorySelectedEvent, _currentIndex);
    }

    private void UpdateUi(bool showTerritoryUi, bool isToggling)
    {
      if (isToggling)
      {
        if (showTerritoryUi)
          territoryUi.FadeIn();
        else
          territoryUi.FadeOut();
      }
      else
      {
        territoryUi.SetFadeImmediately(showTerritoryUi);
      }

      // Map clicks and the territory UI never receive raycasts at the same time.
      clickRaycaster.enabled = !showTerritoryUi;
      territoryUi.CanvasGroup.blocksRaycasts = showTerritoryUi;

      if (showTerritoryUi)
      {
        SetButtonsAndLabels();
        // Coming from overview, the card list updates at once; moving between territories, it uses
        // the map's territory transition duration.
        SetCardsInTerritory(isToggling ? 0.0f : mapPresenter.TerritoryTransitionDuration);
      }
    }

    private void SetButtonsAndLabels()
    {
      // Uses the same bounds that OnNextClicked and OnPreviousClicked check.
      nextButton.interactable = _currentIndex < _highestIndex;
      previousButton.interactable = _currentIndex > 0;

      TextLocalizer.SetOriginalText(territoryNameHeader, CurrentTerritoryName(), true, true);
    }

    private void SetCardsInTerritory(float transitionDuration)
    {
      // Get rewards
      cardsInTerritory.SetTerritory(_currentIndex, transitionDuration);
    }
    #endregion
  }
}
