/*
 * Hosts one persistent UI root that swaps full screens and stacks popups over them, loading each
 * prefab through a dictionary asset keyed by the screen type's assembly-qualified name. Awake
 * stores the static instance and starts async loads of the UISystem prefab (camera and canvases)
 * and of that dictionary, then hooks the completion handlers that clear the shared in-progress
 * flag. A screen request runs through ShowInternalScreen, ChangeScene, an optional scene
 * transition and OnSceneTransitionComplete, which focuses the screen and records it in a static
 * history that TryGoBackOnStack replays. Popups are instantiated under a canvas and appended to
 * the focused TweenedScreen's Popups list.
 */
using System;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;
using common_infra.Unity.UI.ScreenManager.Engine;
using Coffee.UIEffects;
using WellaLor;
using TripleRoyale.GameBoard;
using TripleRoyale.LoadingScreen.BaseClasses;
using TripleRoyale.Sagamap;
using TripleRoyale.HomeScreen;
using TripleRoyale.LLPScene;
using TripleRoyale.Popup.LevelOutro.LevelComplete;
using TripleRoyale.Popup.LevelOutro.LevelCompletePopup;
using Unity.Mathematics;
using UnityEngine.UI;



public class PSScreenManager : BaseMonoManager
{
  /// <summary>
  /// Filled asynchronously by SetupInternalDictionary; until that load finishes, lookups find
  /// nothing and screen or popup changes log an error and complete as failed.
  /// </summary>
  private Dictionary<string, string> screenTypesDictionary = new Dictionary<string, string>();
  /// <summary>
  /// Instances registered by LoadPrefabToMemory, keyed by runtime type; ChangeScene reuses these
  /// objects instead of instantiating, and nothing here removes an entry.
  /// </summary>
  private Dictionary<Type, GameObject> prefabsInMemory = new Dictionary<Type, GameObject>();

  private const string SCREEN_MANAGER_DICTIONARY_FILENAME = "screenManagerDictionary";
  private const string UI_SYSTEM_PREFAB = "UISystem";

  /// <summary>
  /// Set in Awake and cleared in OnDestroy; every static entry point reaches the manager through
  /// it, and ScreenShowComplete, StartSmCoroutine, GetLoadingScreenParent and the loading-screen
  /// helpers use it without a null check.
  /// </summary>
  private static PSScreenManager _instance;

  public static Camera UICamera { get; private set; }

  private WellaLor.ScreenManagerDictionaryScriptableObject _dictionaryScriptableObjectInternal;
  /// <summary>
  /// Static queue filled by DoOnStart and drained by InvokeRepeatingOnStart, which sets it back to
  /// null once empty.
  /// </summary>
  private static List<Action> pendingActions;

  /// <summary>
  /// Compared in AddToScreenHistoryStack: showing a screen of this type resets the history to that
  /// single entry.
  /// </summary>
  private Type HomeScreenType;

  private Transform _popupCanvas;
  private Transform _tweenedCanvas;
  private Transform _unstrechedTweenedCanvas;
  private Transform _unstrechedPopupCanvas;
  private Transform _transitionCanvas;
  public Transform ToasterCanvas;

  private IAssetProvider _assetProvider;
  private SceneTransitionManager _sceneTransitionManager;
  private BaseScreen _transitionScreen;
  /// <summary>
  /// Invoked by RaiseUICanvasInitComplete once SetupUICameraAndCanvas has filled the canvas fields.
  /// </summary>
  private Action _onUICanvasInitComplete;

  private LoadingScreenPrefabProvider _loadingScreenPrefabProvider;

  private void RaiseUICanvasInitComplete()
  {
    _onUICanvasInitComplete?.Invoke();
  }

  public GameObject TransitionScreen { get; set; }

  /// <summary>
  /// SetupInternalDictionary and SetupUICameraAndCanvas are async void, so Awake returns before
  /// either finishes; canvases, UICamera and the type dictionary stay unset until their awaits
  /// complete.
  /// </summary>
  public void Awake()
  {
    _instance = this as PSScreenManager;

    // Kept across scene loads because ChangeScene may trigger scene transitions through
    // SceneTransitionManager.
    DontDestroyOnLoad(gameObject);

    _assetProvider = DependencyProvider.GetInstanceAsSingle<IAssetProvider>();

    _sceneTransitionManager = new SceneTransitionManager(_assetProvider);

    SetupInternalDictionary();
    SetupUICameraAndCanvas();

    // Both handlers reset _screenChangeInProgress; each path through ChangeScene and
    // ShowInternalPopup that sets the flag ends by raising one of these events.
    OnScreenManagerScreenChangeComplete += ScreenChangeComplete;
    OnScreenManagerPopupChangeComplete += PopupChangeComplete;
  }

  public void OnDestroy()
  {
    StopAllCoroutines();
    _instance = null;
  }

  /// <summary>
  /// Instantiates the UISystem prefab under this object and copies its camera and canvas references
  /// into the fields that ChangeScene and ShowInternalPopup parent into.
  /// </summary>
  private async void SetupUICameraAndCanvas()
  {
    var goUISystem = await _assetProvider.InstantiateAsync(UI_SYSTEM_PREFAB, transform);
    
    var uiSystem = goUISystem.GetComponent<UISystem>();

    UICamera = uiSystem.screenCamera;
    _unstrechedTweenedCanvas = uiSystem.unstrechedTweenedCanvas;
    _unstrechedPopupCanvas = uiSystem.unstrechedPopupCanvas;
    _tweenedCanvas = uiSystem.tweenedCanvas;
    _popupCanvas = uiSystem.popupCanvas;
    _transitionCanvas = uiSystem.transitionCanvas;
    ToasterCanvas = uiSystem.toasterCanvas;

    // Runs only after the prefab exists, so an EventSystem inside the prefab is found and no
    // second one is created.
    TryAddEventSystem();

    RaiseUICanvasInitComplete();
  }

  private void TryAddEventSystem()
  {
    // FindObjectOfType searches active objects, so an inactive EventSystem elsewhere still leads
    // to a new one.
    if (FindObjectOfType<EventSystem>() == null)
    {
      CreateEventSystem();
    }
  }

  private void CreateEventSystem()
  {
    // Kept across scene loads like the manager itself.
    DontDestroyOnLoad(new GameObject("EventSystem", typeof(EventSystem)));
  }

  /// <summary>
  /// Copies the asset's parallel keys and values lists, pairing index i of each; on a duplicate key
  /// the first value is kept and the error names both values, e.g. keys [A, B, A] with values [x,
  /// y, z] give A to x and B to y, and the log shows z and x.
  /// </summary>
  private async void SetupInternalDictionary()
  {
    _dictionaryScriptableObjectInternal =
      await _assetProvider.LoadAssetAsync<ScreenManagerDictionaryScriptableObject>(SCREEN_MANAGER_DICTIONARY_FILENAME);

    // If the asset fails to load, the dictionary stays empty and every type not held in
    // prefabsInMemory fails to open.
    if (_dictionaryScriptableObjectInternal != null)
    {
      for (int i = 0; i < _dictionaryScriptableObjectInternal.keys.Count; i++)
      {
        if (!screenTypesDictionary.ContainsKey(_dictionaryScriptableObjectInternal.keys[i]))
        {
          screenTypesDictionary.Add(_dictionaryScriptableObjectInternal.keys[i],
            _dictionaryScriptableObjectInternal.values[i]);
        }
        else
        {
          Debug.LogError("Issue with ScreenManager ScriptableObject Dictionary:\nTwo or more files using the type " +
                         _dictionaryScriptableObjectInternal.keys[i] + "\n\n" + _dictionaryScriptableObjectInternal.values[i] + "\n" +
                         screenTypesDictionary[_dictionaryScriptableObjectInternal.keys[i]]);
        }
      }
    }
  }

  /// <summary>
  /// Instantiates the TransitionScreen prefab under the transition canvas, keeps its BaseScreen for
  /// ToggleTransitionScreenView, then clears the property; it needs TransitionScreen set and
  /// _transitionCanvas ready.
  /// </summary>
  private void SetupTransitionScreen()
  {
    GameObject trasnsitionScreen = Instantiate(TransitionScreen, _transitionCanvas);
    _transitionScreen = trasnsitionScreen.GetComponent<BaseScreen>();
    TransitionScreen = null;
  }

  public void Start()
  {
    // Period is 200 ms / 1000 = 0.2 s; InvokeRepeating finds the method by its name string, so
    // renaming InvokeRepeatingOnStart stops the queue from draining.
    InvokeRepeating("InvokeRepeatingOnStart", 0.0f,
      REPEAT_COMPUTATION_DURATION_MS / 1000f);
  }

  /// <summary>
  /// Walks backwards so RemoveAt(i) never shifts an unvisited entry; three queued actions run
  /// third, second, first. An action queued by DoOnStart during the loop lands past the current
  /// index and waits for the next tick.
  /// </summary>
  public void InvokeRepeatingOnStart()
  {
    if (pendingActions != null && pendingActions.Count > 0)
    {
      for (int i = pendingActions.Count - 1; i >= 0; i--)
      {
        pendingActions[i]?.Invoke();
        pendingActions.RemoveAt(i);
      }

      if (pendingActions.Count < 1)
      {
        pendingActions = null;
      }
    }
  }

  protected delegate void FillNotchFillerInternal(Image sample);

  protected delegate void FillNotchFillerInternalGradient(UIGradient sample);

  /// <summary>
  /// Static hooks for notch-filler handlers; each Raise method below invokes whatever is assigned
  /// and does nothing when unassigned.
  /// </summary>
  protected static FillNotchFillerInternal fillNotchFillerInternal;
  protected static FillNotchFillerInternalGradient fillNotchFillerInternalGradient;
  protected static Action clearNotchFillerInternal;

  public static void RaiseFillNotchFillerInternal(Image sample)
  {
    fillNotchFillerInternal?.Invoke(sample);
  }

  public static void RaiseFillNotchFillerInternalGradient(UIGradient sample)
  {
    fillNotchFillerInternalGradient?.Invoke(sample);
  }

  public static void RaiseClearNotchFillerInternal()
  {
    clearNotchFillerInternal?.Invoke();
  }

  /// <summary>
  /// The current full screen: set in OnSceneTransitionComplete, cleared by CloseActionOnFocus, and
  /// used as the host for popups and the back key.
  /// </summary>
  public BaseScreen Focus
  {
    get { return _focus; }
    set { _focus = value; }
  }

  #region Screen Management

  public delegate void ScreenManagerScreenOpened(BaseScreen baseScreen, params object[] args);

  /// <summary>
  /// Shared by screen and popup changes: true from the start of a change until ScreenChangeComplete
  /// or PopupChangeComplete runs; while true, new requests and the back key are ignored.
  /// </summary>
  private bool _screenChangeInProgress;

  private WellaLor.BaseScreen _focus;

  /// <summary>
  /// Whether the current change opened the transition screen; ScreenShowComplete hides it and
  /// resets this flag, ScreenChangeComplete leaves it alone.
  /// </summary>
  private bool _screenChangeTransition;

  private GameObject _nextScreenGameObject;

  private object[] _screenChangeParams;

  /// <summary>
  /// Empty means ChangeScene takes the scene name from the new screen's ScreenData.
  /// </summary>
  private string _screenChangeSceneName = string.Empty;

  private Type _screenType;

  public static ScreenManagerScreenOpened OnScreenManagerScreenOpened;
  private static Action OnScreenManagerScreenChangeComplete;

  public static void RaiseScreenManagerScreenOpened(BaseScreen baseScreen, params object[] args)
  {
    OnScreenManagerScreenOpened?.Invoke(baseScreen);
  }

  public static void RaiseScreenManagerScreenChangeComplete()
  {
    OnScreenManagerScreenChangeComplete?.Invoke();
  }

  private static List<ScreenManagerHistoryEntry> _screenHistory;

  /// <summary>
  /// Created on first access; being static, the history outlives any single manager instance.
  /// </summary>
  private static List<ScreenManagerHistoryEntry> ScreenHistory
  {
    get
    {
      if (_screenHistory == null)
      {
        _screenHistory = new List<ScreenManagerHistoryEntry>();
      }

      return _screenHistory;
    }
    set => _screenHistory = value;
  }

  /// <summary>
  /// A home screen resets history to one home entry. Otherwise the first entry the comparer treats
  /// as equal is removed and the new entry appended, so revisiting moves a screen to the top: if
  /// the comparer matches A, [Home, A, B] plus A gives [Home, B, A].
  /// </summary>
  protected void AddToScreenHistoryStack(Type type, string sceneName, bool screenTransition, params object[] parameters)
  {
    if (type == HomeScreenType)
    {
      ScreenHistory.Clear();
      ScreenHistory.Add(new ScreenManagerHistoryEntry(HomeScreenType));
      return;
    }

    ScreenManagerHistoryEntry entry = new ScreenManagerHistoryEntry(type, sceneName, screenTransition, parameters);

    for (int i = 0; i < ScreenHistory.Count; i++)
    {
      if (ScreenManagerHistoryEntry.ObjectComparer(entry, ScreenHistory[i]))
      {
        ScreenHistory.RemoveAt(i);
        break;
      }
    }

    ScreenHistory.Add(entry);
  }

  /// <summary>
  /// Period for the pending-action loop started in Start.
  /// </summary>
  private const float REPEAT_COMPUTATION_DURATION_MS = 200f;
  /// <summary>
  /// screenId from the ScreenData of the last screen shown, set in OnSceneTransitionComplete.
  /// </summary>
  public static int ScreenManagerCurrentScreen;

  /// <summary>
  /// Load a screen, parameters are used to pass custom data to screen; screen action is loaded on show complete
  /// </summary>
  public static void ShowScreen<T>(params object[] parameters) where T : BaseScreen
  {
    if (_instance == null)
    {
      Debug.LogError("ScreenManager might not be initialized. Instance is null");
      return;
    }

    // No transition overlay, and an empty scene name so ChangeScene reads it from the screen's
    // ScreenData.
    _instance.ShowInternalScreen(typeof(T), string.Empty, false, parameters);
  }

  /// <summary>
  /// Hides the current focus with CheckHide and clears Focus; ChangeScene calls it before the new
  /// screen is instantiated.
  /// </summary>
  private static void CloseActionOnFocus()
  {
    if (_instance.Focus == null)
    {
      Debug.Log("<color=red>Focus is null. Closed action called on focus!</color>");
      return;
    }

    _instance.Focus.CheckHide();
    _instance.Focus = null;
  }

  /// <summary>
  /// When enabled, the callback is handed to the transition screen's Initialize; with no transition
  /// screen set up, nothing happens and callBack is not invoked.
  /// </summary>
  public void ToggleTransitionScreenView(bool enable, Action callBack = null)
  {
    if (_transitionScreen != null)
    {
      if (enable)
        _transitionScreen.Initialize(callBack);
      else
        _transitionScreen.Hide();
    }
  }

  public static Transform GetLoadingScreenParent()
  {
    return _instance._transitionCanvas;
  }

  /// <summary>
  /// The request is stored in fields because ChangeScene takes no arguments so it can serve as a
  /// callback; ChangeScene and OnSceneTransitionComplete read these fields later.
  /// </summary>
  private void ShowInternalScreen(Type screenType, string sceneName, bool showTransition, params object[] parameters)
  {
    // A request during a change is dropped, not queued.
    if (_instance._screenChangeInProgress)
    {
      Debug.Log("Screen/Popup change already in progress, ignoring");
      return;
    }

    _screenChangeInProgress = true;
    _screenChangeTransition = showTransition;
    _screenChangeParams = parameters;
    _screenChangeSceneName = sceneName;
    _screenType = screenType;

    if (_screenChangeTransition)
    {
      ToggleTransitionScreenView(true, ChangeScene);
    }
    else
    {
      ChangeScene();
    }
  }

  /// <summary>
  /// Picks the source in order: a cached instance from prefabsInMemory, else the dictionary asset
  /// key; with neither, it logs and raises the completion event so the in-progress flag clears.
  /// </summary>
  private async void ChangeScene()
  {
    bool alreadyLoaded = false;
    bool fromBundle = false;
    GameObject existingGameobject = null;

    if (prefabsInMemory.ContainsKey(_screenType))
    {
      existingGameobject = prefabsInMemory[_screenType];
      alreadyLoaded = true;
    }
    else if (_screenType.AssemblyQualifiedName != null)
    {
      if (screenTypesDictionary != null && screenTypesDictionary.Count > 0 &&
          screenTypesDictionary.ContainsKey(_screenType.AssemblyQualifiedName))
      {
        fromBundle = true;
      }
      else
      {
        Debug.LogError("Could not find " + _screenType.AssemblyQualifiedName + " in ScreenManager dictionary.");
      }
    }
    else
    {
      Debug.LogError("Rebuild asset bundles ");
    }

    CloseActionOnFocus();

    if (alreadyLoaded || fromBundle)
    {
      // A cached object is reused as is; a new one is instantiated under the unstretched tweened
      // canvas and may be moved in OnSceneTransitionComplete.
      _nextScreenGameObject = alreadyLoaded ? existingGameobject : await _assetProvider.InstantiateAsync(screenTypesDictionary[_screenType.AssemblyQualifiedName], _unstrechedTweenedCanvas);
      
      if (_nextScreenGameObject != null)
      {
        // Kept inactive until the scene is ready; OnSceneTransitionComplete activates it.
        _nextScreenGameObject.SetActive(false);

        if (string.IsNullOrEmpty(_screenChangeSceneName))
        {
          BaseScreenData screenData = _nextScreenGameObject.GetComponent<BaseScreen>().ScreenData;
          if (string.IsNullOrEmpty(screenData.sceneName))
          {
            Debug.LogError("Empty sceneName for screen " + _screenType.AssemblyQualifiedName);
            OnSceneTransitionFailure();
            return;
          }

          _screenChangeSceneName = screenData.sceneName;
        }

        // False means no transition is needed, so completion runs at once; otherwise the
        // transition manager calls back OnSceneTransitionComplete or OnSceneTransitionFailure
        // later.
        if (!_sceneTransitionManager.CheckAndTriggerSceneTransition(_screenChangeSceneName,
              OnSceneTransitionComplete,
              OnSceneTransitionFailure))
        {
          OnSceneTransitionComplete();
        }
      }
      else
      {
        Debug.LogError("Screen change failed");
        RaiseScreenManagerScreenChangeComplete();
      }
    }
    else
    {
      Debug.LogError("Screen change failed");
      RaiseScreenManagerScreenChangeComplete();
    }
  }

  private void OnSceneTransitionFailure()
  {
    RaiseScreenManagerScreenChangeComplete();
  }

  /// <summary>
  /// Activates the new screen, focuses it, records history and raises the events; a screen without
  /// a BaseScreen component only logs and completes.
  /// </summary>
  private void OnSceneTransitionComplete()
  {
    if (!_nextScreenGameObject.activeSelf) _nextScreenGameObject.SetActive(true);

    BaseScreen nextScreen = _nextScreenGameObject.GetComponent<BaseScreen>();

    if (nextScreen != null)
    {
      if (nextScreen is TweenedScreen tweenedScreen)
      {
        // Screens with bottomNotchStrech move to the tweened canvas and fill it with zero offsets;
        // others stay under the unstretched canvas.
        if (tweenedScreen.bottomNotchStrech && _tweenedCanvas != null)
        {
          _nextScreenGameObject.transform.SetParent(_tweenedCanvas);
          _nextScreenGameObject.transform.localScale = Vector3.one;
          _nextScreenGameObject.transform.localPosition = Vector3.zero;

          RectTransform rt = _nextScreenGameObject.transform.GetComponent<RectTransform>();
          rt.offsetMax = Vector2.zero;
          rt.offsetMin = Vector2.zero;
        }
      }

      ScreenManagerCurrentScreen = nextScreen.ScreenData.screenId;
      Focus = nextScreen;

      // The change-complete event below resets the in-progress flag before the opened handlers and
      // OnShowComplete run, so those may start another change.
      nextScreen.Initialize(_screenChangeParams);

      if (nextScreen != null && !nextScreen.ScreenData.excludeFromHistoryStack)
      {
        AddToScreenHistoryStack(nextScreen.GetType(), _screenChangeSceneName, _screenChangeTransition,
          _screenChangeParams);
      }

      RaiseScreenManagerScreenChangeComplete();
      RaiseScreenManagerScreenOpened(nextScreen);
      nextScreen.OnShowComplete();
    }
    else
    {
      Debug.LogError("Exception! Component extending BaseScreen (" +
                     _nextScreenGameObject.name + ") could not be found on prefab.");
      RaiseScreenManagerScreenChangeComplete();
    }
  }

  /// <summary>
  /// _screenChangeTransition is not reset here, so ScreenShowComplete can still hide the overlay
  /// after the change completes.
  /// </summary>
  private void ScreenChangeComplete()
  {
    _screenChangeInProgress = false;
    _nextScreenGameObject = null;
    _screenChangeParams = null;
  }

  /// <summary>
  /// Hides the transition overlay only when the current change opened it.
  /// </summary>
  public static void ScreenShowComplete()
  {
    if (_instance._screenChangeTransition)
    {
      _instance.ToggleTransitionScreenView(false);
      _instance._screenChangeTransition = false;
    }
  }

  public static TweenedScreen GetTopMostTweenedScreen()
  {
    if (_instance != null && _instance.Focus != null)
    {
      if (_instance.Focus is TweenedScreen screen)
      {
        return screen;
      }
    }

    return null;
  }

  /// <summary>
  /// Compares exact runtime types, so a subclass of the given type does not match.
  /// </summary>
  public static bool IsTopBaseScreenOfType(Type type) => type == GetTopMostBaseScreen()?.GetType();

  /// <summary>
  /// Returns the last popup on the focused TweenedScreen if it has any, otherwise the focused
  /// screen itself.
  /// </summary>
  public static BaseScreen GetTopMostBaseScreen()
  {
    if (_instance != null && _instance.Focus != null)
    {
      if (_instance.Focus is TweenedScreen screen && screen.Popups.Count > 0)
      {
        return screen.Popups.Last();
      }

      return _instance.Focus;
    }

    return null;
  }

  public static bool IsTopTweenedScreenOfType(Type type) => type == GetTopMostTweenedScreen()?.GetType();

  /// <summary>
  /// Only forwards to TryGoBackOnStack when a screen is focused; popups are not handled here
  /// directly.
  /// </summary>
  public static void ClosePopupsAndBackOnFocus()
  {
    if (_instance != null && _instance.Focus != null)
    {
      TryGoBackOnStack();
    }
  }

  /// <summary>
  /// The first instance registered for a type wins; later ones are ignored.
  /// </summary>
  public static void LoadPrefabToMemory(BaseScreen screen)
  {
    Type screenType = screen.GetType();
    if (_instance != null)
    {
      if (!_instance.prefabsInMemory.ContainsKey(screenType))
      {
        _instance.prefabsInMemory.Add(screenType, screen.gameObject);
      }
    }
    else
    {
      Debug.LogError("Couldn't load prefab to memory, screen manager is null");
    }
  }

  /// <summary>
  /// A method to call back on ScreenManager stack
  /// </summary>
  public static bool TryGoBackOnStack()
  {
    // A focused screen excluded from history never entered it, so the top entry is the screen
    // beneath and one entry is enough. Otherwise the top is the current screen: it is popped and
    // the next shown, needing two. E.g. [Home, Map, Game] with Game focused pops Game and shows
    // Map; [Home] alone returns false. True means a request was issued.
    if (_instance != null)
    {
      bool excludeFromHistory = false;
      if (_instance.Focus != null)
      {
        excludeFromHistory = _instance.Focus.ScreenData.excludeFromHistoryStack;
      }

      if ((excludeFromHistory && ScreenHistory.Count > 0) ||
          (!excludeFromHistory && ScreenHistory.Count > 1)
         ) //some screens might need to be excluded like the popup screens
      {
        if (!excludeFromHistory)
        {
          ScreenHistory.RemoveAt(ScreenHistory.Count - 1);
        }

        ScreenManagerHistoryEntry entry = ScreenHistory[ScreenHistory.Count - 1];
        _instance.ShowInternalScreen(entry.ScreenType, entry.SceneName, entry.ShowTransition, entry.Parameters);
        return true;
      }
    }

    return false;
  }
  #endregion

  #region Popup Management

  public static ScreenManagerPopupChange OnScreenManagerPopupOpened;

  public static ScreenManagerPopupChange OnScreenManagerPopupClosed;

  private static Action OnScreenManagerPopupChangeComplete;

  public delegate void ScreenManagerPopupChange(BaseScreen baseScreen, params object[] args);

  public static void RaiseScreenManagerPopupOpened(PopupScreen popupScreen, params object[] args)
  {
    OnScreenManagerPopupOpened?.Invoke(popupScreen);
  }

  public static void RaiseScreenManagerPopupClosed(PopupScreen popupScreen, params object[] args)
  {
    OnScreenManagerPopupClosed?.Invoke(popupScreen);
  }

  public static void RaiseScreenManagerPopupChangeComplete()
  {
    OnScreenManagerPopupChangeComplete?.Invoke();
  }

  /// <summary>
  /// Popups need a focused screen to attach to.
  /// </summary>
  public static void ShowPopup<T>(params object[] parameters) where T : PopupScreen
  {
    if (_instance == null)
    {
      Debug.LogError("ScreenManager might not be initialized. Instance is null");
      return;
    }

    if (_instance.Focus == null)
    {
      Debug.LogError("Cannot show popup. Screen in focus is null");

      return;
    }

    _instance.ShowInternalPopup(typeof(T), parameters);
  }

  /// <summary>
  /// Checks in order: a change in progress, then a popup of the same type already on the focused
  /// screen, and only then sets the in-progress flag, so the early returns leave the flag
  /// untouched.
  /// </summary>
  private async void ShowInternalPopup(Type baseScreenType, params object[] parameters)
  {
    if (_instance._screenChangeInProgress)
    {
      Debug.Log("Screen/Popup change already in progress, ignoring");
      return;
    }

    bool fromBundle = false;
    Type popupScreenType = baseScreenType;
    if (PopupShown(popupScreenType))
    {
      Debug.Log("Screen Already Added Spam Tap");
      return;
    }

    _screenChangeInProgress = true;

    if (popupScreenType.AssemblyQualifiedName != null)
    {
      if (screenTypesDictionary != null && screenTypesDictionary.Count > 0 &&
          screenTypesDictionary.ContainsKey(popupScreenType.AssemblyQualifiedName))
      {
        fromBundle = true;
      }
      else
      {
        Debug.LogError("Rebuild asset bundles");
      }
    }
    else
    {
      Debug.LogError("Could not find " + popupScreenType + " in ScreenManager dictionary.");
    }

    if (fromBundle && Focus != null)
    {
      // Returns the popup canvas for every type.
      Transform popupParentTransform = GetParentForPopup(popupScreenType);
      var popupObject = await _assetProvider.InstantiateAsync(screenTypesDictionary[
        popupScreenType.AssemblyQualifiedName], popupParentTransform);
      
      if (popupObject == null)
      {
        Debug.LogError("Popup change failed");
        RaiseScreenManagerPopupChangeComplete();
        return;
      }

      if (!popupObject.activeSelf) popupObject.SetActive(true);

      PopupScreen popup = popupObject.GetComponent<PopupScreen>();

      if (popup != null)
      {
        if (popup.ScreenData != null)
        {
          if (popup.ScreenData is PopupScreenData popUpScreenData)
          {
            // The new popup is not yet in Popups, so its parent is the focused screen or that
            // screen's current top popup.
            if (popUpScreenData.openInsideParentTransform)
            {
              GameObject go = popup.gameObject;
              go.transform.SetParent(GetTopMostBaseScreen().transform);
              go.transform.localScale = Vector3.one;
              go.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
            }
            else if (popup is var popupScreen1 &&
                     popupScreen1.bottomNotchUnstreched && _unstrechedPopupCanvas != null)
            {
              GameObject go = popup.gameObject;
              go.transform.SetParent(_unstrechedPopupCanvas);
              go.transform.localScale = Vector3.one;
              go.transform.localPosition = Vector3.zero;

              RectTransform rt = go.transform.transform.GetComponent<RectTransform>();
              rt.offsetMax = Vector2.zero;
              rt.offsetMin = Vector2.zero;
            }
          }
        }

        (Focus as TweenedScreen)?.OnAddPopup(popup.GetType(), popup.ScreenData as PopupScreenData);
        (Focus as TweenedScreen)?.Popups.Add(popup);

        // The popup is added to Popups before Initialize, so PopupShown already sees it; with a
        // focus that is not a TweenedScreen, it is not tracked and ParentScreen becomes null.
        popup.Initialize(parameters);
        popup.ParentScreen = Focus as TweenedScreen;

        // Completion clears the in-progress flag before OnShowComplete and the opened event run.
        RaiseScreenManagerPopupChangeComplete();
        popup.OnShowComplete();
        RaiseScreenManagerPopupOpened(popup);
      }
      else
      {
        Debug.LogError("Exception! Component extending BaseScreen (" + popupScreenType.AssemblyQualifiedName + ") could not be found on prefab.");
        RaiseScreenManagerPopupChangeComplete();
      }
    }
    else
    {
      Debug.LogError("Cannot open popup, Screen in focus is null!");
      RaiseScreenManagerPopupChangeComplete();
    }
  }

  protected Transform GetParentForPopup(Type popupScreenType)
  {
    return _popupCanvas;
  }

  private void PopupChangeComplete()
  {
    _screenChangeInProgress = false;
  }
  #endregion

  /// <summary>
  /// The action runs on the next 0.2 s tick; the list is static, so actions queued before the
  /// manager exists run after its Start.
  /// </summary>
  public static void DoOnStart(Action method)
  {
    if (pendingActions == null)
    {
      pendingActions = new List<Action>();
    }

    pendingActions.Add(method);
  }

  /// <summary>
  /// Called from Update on Escape; ignored while a change is in progress, otherwise the focused
  /// screen handles the back press.
  /// </summary>
  public static void BackActionOnFocus()
  {
    if (_instance != null && _instance.Focus != null)
    {
      if (!_instance._screenChangeInProgress)
      {
        _instance.Focus.HardwareBackButtonPressed();
      }
    }
  }

  /// <summary>
  /// Matches exact popup types on the focused TweenedScreen; any other focus counts as having no
  /// popups.
  /// </summary>
  public bool PopupShown(Type popUpType)
  {
    var popups = (Focus as TweenedScreen)?.Popups;
    if (popups == null)
    {
      return false;
    }

    foreach (PopupScreen popup in popups)
    {
      if (popUpType == popup.GetType())
      {
        return true;
      }
    }

    return false;
  }

  /// <summary>
  /// Checks the focused TweenedScreen and its popups by exact type; a focus that is not a
  /// TweenedScreen gives false.
  /// </summary>
  public static bool IsScreenAlive(Type type)
  {
    bool found = false;
    var screen = GetTopMostTweenedScreen();

    if (screen != null)
    {
      if (screen.GetType() == type) found = true;
      else if (screen.Popups != null && screen.Popups.Count > 0)
      {
        foreach (var obsaRioScreen in screen.Popups)
        {
          if (obsaRioScreen != null && obsaRioScreen.GetType() == type)
          {
            found = true;
            break;
          }
        }
      }
    }

    return found;
  }

  /// <summary>
  /// Runs on the manager so the coroutine is stopped by StopAllCoroutines in OnDestroy.
  /// </summary>
  public static void StartSmCoroutine(System.Collections.IEnumerator enumerator)
  {
    _instance.StartCoroutine(enumerator);
  }

  private void Update()
  {
    if (Input.GetKeyDown(KeyCode.Escape))
    {
      BackActionOnFocus();
    }
  }

  /// <summary>
  /// The loading screen provider is fetched here, not in Awake, so ShowScreenWithTransition,
  /// ShowLLPScreen, TryGoBackWithTransition and HideTransition need Initialize to have run.
  /// </summary>
  public override void Initialize()
  {
    _loadingScreenPrefabProvider =
      DependencyProvider.GetInstanceAsSingle<LoadingScreenPrefabProvider>();

    OnScreenManagerScreenOpened += OnScreenOpened;
    OnScreenManagerPopupOpened += OnPopupOpened;
    
    base.Initialize();
  }

  /// <summary>
  /// Shows the loading screen chosen by game mode; its callback hides banner ads and then opens the
  /// screen without the internal transition overlay.
  /// </summary>
  public static async void ShowScreenWithTransition<T>(params object[] parameters) where T : BaseScreen
  {
    string assetId = GetLoadingScreenAssetId();
    await _instance._loadingScreenPrefabProvider.ShowLoadingScreenAsync(assetId,
      () =>
      {
        HideBannerAds();
        ShowScreen<T>(parameters);
      });
  }
  
  private static string GetLoadingScreenAssetId()
  {
    GameplayModes gameMode = DependencyProvider.GetInstanceAsSingle<Managers.GameModeManager>().GetGameMode();

    switch (gameMode)
    {
      case GameplayModes.DailyChallenge:
        return "DcLoadingscreen";
      case GameplayModes.BonusLevel:
        return "BonusLevelTransitionScreen";
      default:
        return "LoadingScreen";
    }
  }

  private static void ShowBannerAds()
  {
    DependencyProvider.GetInstanceAsSingle<Ads.GameAdsManager>().TryShowBannerAds();
  }

  private static void HideBannerAds()
  {
    DependencyProvider.GetInstanceAsSingle<Ads.GameAdsManager>().TryHideBannerAd();
  }

  /// <summary>
  /// Daily challenge always gets its own popup. Otherwise the runtime value is clamped to 0..2: 0
  /// defers to the experiment variant, any other value is shifted down by one. E.g. 2 gives 1 and
  /// LevelCompletePopup, 5 clamps to 2 and also gives 1, 1 gives 0, and -3 clamps to 0 and then
  /// becomes -1, so both fall to the daily challenge popup.
  /// </summary>
  public static void OpenLevelOutro(GameplayModes gameplayModes, params object[] parameters)
  {
    if (gameplayModes == GameplayModes.DailyChallenge)
    {
      ShowPopup<LevelCompletePopupDailyChallenge>(parameters);
      return;
    }

    int temp = RuntimeWrapper.GetRuntimeValue("level_outro", 0);
    var possibleValue = math.clamp(temp, 0, 2);

    if(temp == 0)
      possibleValue = ExperimentWrapper.Instance.GetChosenVariant("level_outro");
    else
      possibleValue--;

    Debug.Log($"Outro Variant : {possibleValue} Outro Runtime Value : {temp}");
    switch (possibleValue)
    {
      case 0:
        ShowPopup<LevelCompletePopupDailyChallenge>(parameters);
        break;
      case 1:
        ShowPopup<LevelCompletePopup>(parameters);
        break;
      default:
        ShowPopup<LevelCompletePopupDailyChallenge>(parameters);
        break;
    }
  }

  /// <summary>
  /// Variant 1 opens HomeScreen; 0 or any other variant opens SagamapScreen, each behind the
  /// "LoadingScreen" asset.
  /// </summary>
  public static async void ShowLLPScreen(params object[] parameters)
  {
    switch (ExperimentWrapper.Instance.GetChosenVariant("llpscreen"))
    {
      case 0:
        await _instance._loadingScreenPrefabProvider.ShowLoadingScreenAsync("LoadingScreen",
          () =>
          {
            ShowScreen<SagamapScreen>(parameters);
          });
        break;
      case 1:
        await _instance._loadingScreenPrefabProvider.ShowLoadingScreenAsync("LoadingScreen",
          () =>
          {
            ShowScreen<HomeScreen>(parameters);
          });
        break;
      default:
        await _instance._loadingScreenPrefabProvider.ShowLoadingScreenAsync("LoadingScreen",
          () =>
          {
            ShowScreen<SagamapScreen>(parameters);
          });
        break;
    }
  }

  /// <summary>
  /// Returns the focused screen when it is a SagamapScreen or HomeScreen, otherwise null.
  /// </summary>
  public static LLPScreen GetLLPScreen()
  {
    TweenedScreen topMostTweenedScreen = GetTopMostTweenedScreen();
    switch (topMostTweenedScreen)
    {
      case SagamapScreen sagaMap:
        return sagaMap;
      case HomeScreen home:
        return home;
    }
    return null;
  }

  /// <summary>
  /// The loading screen is requested only when a back request was issued, and it is not awaited.
  /// </summary>
  public static bool TryGoBackWithTransition()
  {
    bool result = TryGoBackOnStack();
    if (result)
      _instance._loadingScreenPrefabProvider.ShowLoadingScreenAsync("LoadingScreen");
    return result;
  }

  /// <summary>
  /// After the loading screen hides, banner ads are shown and then callBack runs.
  /// </summary>
  public static void HideTransition(Action callBack = null)
  {
    _instance._loadingScreenPrefabProvider.Hide(() =>
    {
      ShowBannerAds();
      callBack?.Invoke();
    });
  }

  /// <summary>
  /// Logs "screen_" plus the type name; for GameplayScreen the puzzle kingdom and pack puzzle id
  /// from TrackingUtils are appended with underscores.
  /// </summary>
  private void OnScreenOpened(BaseScreen baseScreen, object[] args)
  {
    var screenType = baseScreen.GetType();
    var screenId = "screen_" + screenType.Name;
    if(screenType == typeof(global::TripleRoyale.GameBoard.GameplayScreen))
    {
      var puzzleTypoe = Core.TrackingUtils.GetPuzzleKingdomTracking();
      var packPuzzleId = Core.TrackingUtils.GetPackPuzzleId();
      screenId += $"_{puzzleTypoe}_{packPuzzleId}";
    }

    Core.GameEvents.Log(screenId);
  }

  /// <summary>
  /// Logs "popup_" plus the popup's type name.
  /// </summary>
  private void OnPopupOpened(BaseScreen baseScreen, object[] args)
  {
    var screenType = baseScreen.GetType();
    var screenId = "popup_" + screenType.Name;
    
    Core.GameEvents.Log(screenId);
  }
}
