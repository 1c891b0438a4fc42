/*
 * A singleton UI canvas that shows menu pages and modal OK or yes/no dialogs, and moves between
 * them with Animator transitions. Show and Hide switch the menu's visibility, cursor lock and
 * camera culling mask, and both go through ChangePage. ChangePage runs one coroutine: it hides the
 * old page, moves the new page's buttons into the shared ButtonsPanel, then shows the page.
 * Dialogs open through ShowDialogAsync, and ConfirmDialog or CancelDialog wait for HideDialogAsync
 * to finish before running the stored callback. Each frame, Update switches between axis and
 * pointer selection, handles cancel, the dialog countdown and the back button, and sets the Soften
 * blur.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class GameMenu : MonoBehaviour
{
	/// <summary>
	/// Axis means keyboard or gamepad navigation through the EventSystem selection; Pointer shows
	/// the cursor and keeps nothing selected.
	/// </summary>
	private enum SelectionMode
	{
		Axis,
		Pointer
	}

	public GameObject Background;
	public GameObject ButtonsPanel;
	public GameObject ContentPanel;
	public GameObject Dialog;
	public Image Vignette;
	public RectTransform CursorTransform;
	
	public float MenuSoftenIntensity = 0;
	
	public float ButtonHeight = 50;

	private static GameMenu _instance;
	/// <summary>
	/// Static, so the first instance whose Start finds it at zero captures it, and later instances
	/// keep that value.
	/// </summary>
	private static float _originalSoftenIntensity;

	private Animator _animator;
	private string _rootPageId;
	private SelectionMode _selectionMode;
	/// <summary>
	/// The active page under ContentPanel/pages, or null when no page is shown.
	/// </summary>
	private GameObject _currentPage = null;
	private bool _isShowing = false;
	private bool _isShowingDialog = false;
	/// <summary>
	/// Counts down in unscaled seconds; a _dialogTimeLimit of zero means the dialog has no
	/// countdown.
	/// </summary>
	private float _dialogTimeLeft;
	private float _dialogTimeLimit;
	private string _dialogMessageId;
	private Action _dialogOkAction;
	private Action _dialogYesAction;
	private Action _dialogNoAction;
	private bool _isDialogImmersive;
	/// <summary>
	/// Saved before an immersive dialog silences the music, and restored at the start of
	/// HideDialogAsync.
	/// </summary>
	private float _oldMusicTargetVolume;
	private Text _dialogCountdownText;
	/// <summary>
	/// The full height includes the countdown row; the reduced height leaves it out.
	/// </summary>
	private float _fullDialogHeight;
	private float _reducedDialogHeight;
	/// <summary>
	/// These are hashed once in Awake; the coroutines compare the transition hashes against the
	/// userNameHash of the current transition.
	/// </summary>
	private int _isPageShowingAnimParam;
	private int _isDialogShowingAnimParam;
	private int _showPageAnimTransition;
	private int _hidePageAnimTransition;
	private int _showDialogAnimTransition;
	private int _hideDialogAnimTransition;
	/// <summary>
	/// Saved in Show; Hide restores it only if it is nonzero.
	/// </summary>
	private int _oldCameraCullingMask;
	
	/// <summary>
	/// The CanvasScaler reference resolution, used to map mouse pixels to canvas units.
	/// </summary>
	private Vector2 _cursorRegion;
	/// <summary>
	/// Any difference from the current mouse position switches axis mode to pointer mode.
	/// </summary>
	private Vector3 _prevMousePos;
	private bool _isLocked = false;
	
	private Soften _soften;

	public static GameMenu Instance
	{
		get
		{
			return _instance;
		}
	}

	public bool IsShowing
	{
		get
		{
			return _isShowing;
		}
	}

	public bool IsShowingDialog
	{
		get
		{
			return _isShowingDialog;
		}
	}

	public string RootPageID
	{
		get
		{
			return _rootPageId;
		}
	}

	/// <summary>
	/// The page object's name, which is also the id that GetPage looks up.
	/// </summary>
	public string CurrentPageID
	{
		get
		{
			if (_currentPage != null)
			{
				return _currentPage.name;
			}

			return null;
		}
	}
	
	public bool IsLocked
	{
		get
		{
			return _isLocked;
		}
	}
	
	

	public GameObject CurrentPage
	{
		get
		{
			return _currentPage;
		}
	}

	void Awake()
	{
		// Without Game the menu cannot read config, so it loads the "game" scene and skips setup,
		// leaving _instance unset.
		if (Game.Instance == null)
		{
			Application.LoadLevel("game");
			return;
		}

		_instance = this;

		// Child references
		RectTransform dialogBox = Dialog.transform.FindChild("box") as RectTransform;
		_dialogCountdownText = dialogBox.FindChild("countdown").GetComponent<Text>();
		_fullDialogHeight = dialogBox.sizeDelta.y;
		// For example, a 200-unit box with a 40-unit countdown row gives a reduced height of 160.
		_reducedDialogHeight = _fullDialogHeight - _dialogCountdownText.GetComponent<RectTransform>().sizeDelta.y;

		// Components
		_animator = GetComponent<Animator>();

		// Parameter and transition IDs
		_isPageShowingAnimParam = Animator.StringToHash("IsPageShowing");
		_isDialogShowingAnimParam = Animator.StringToHash("IsDialogShowing");
		_showPageAnimTransition = Animator.StringToHash("ShowPage");
		_hidePageAnimTransition = Animator.StringToHash("HidePage");
		_showDialogAnimTransition = Animator.StringToHash("ShowDialog");
		_hideDialogAnimTransition = Animator.StringToHash("HideDialog");

		// Initial configuration
		Background.GetComponent<CanvasGroup>().alpha = 0;
		Vignette.GetComponent<CanvasGroup>().alpha = 0;
		ButtonsPanel.SetActive(false);
		ContentPanel.SetActive(false);

		_cursorRegion = GetComponent<CanvasScaler>().referenceResolution;

		_isShowing = false;
		_isShowingDialog = false;
		
		// Camera
		Canvas canvas = GetComponent<Canvas>();
		// The canvas's own camera object is destroyed, and the canvas renders through the main
		// camera's "ui_camera" child instead.
		Destroy(canvas.worldCamera.gameObject);
		canvas.worldCamera = Camera.main.transform.FindChild("ui_camera").camera;
		
	}

	void Start()
	{
		EventSystem.current.SetSelectedGameObject(null);

		_soften = Camera.main.GetComponentInChildren<Soften>();
		if (_originalSoftenIntensity == 0)
		{
			_originalSoftenIntensity = _soften.Intensity;
		}	
	}
	
	void OnDestroy()
	{
		// Clears the singleton only if this instance registered it, so destroying a duplicate
		// leaves the live one in place.
		if(_instance == this)
			_instance = null;
	}

	public void Show(string rootPageId)
	{
		Show(rootPageId, rootPageId);
	}
	
	public void Show(string rootPageId, string pageId)
	{
		// A "home" root sends OnEnterHomeMenu to every GameObject in the scene before anything is
		// shown.
		if (rootPageId == "home")
		{
			foreach (GameObject go in GameObject.FindObjectsOfType<GameObject>())
			{
				go.SendMessage("OnEnterHomeMenu", SendMessageOptions.DontRequireReceiver);
			}
		}

		_rootPageId = rootPageId;

		Localize();
		_isShowing = true;
		
		// Workaround for unity lack of hierarchial enable/disable
		Background.GetComponent<CanvasGroup>().alpha = 1;
		Vignette.GetComponent<CanvasGroup>().alpha = Game.Instance.Config.Video.Advanced.Vignette ? 1 : 0;
		ButtonsPanel.SetActive(true);
		ContentPanel.SetActive(true);
		// The menu opens in axis mode with the cursor hidden; mouse movement in Update switches it
		// to pointer mode.
		CursorTransform.gameObject.SetActive(false);
		_selectionMode = SelectionMode.Axis;
		
		EventSystem.current.SetSelectedGameObject(null);
		
		ChangePage(pageId);
		
		// Records the mouse position so that a still mouse does not trigger pointer mode on the
		// next Update.
		_prevMousePos = Input.mousePosition;
			
		Screen.lockCursor = false;
		
		// While the menu is up, the main camera renders the neutral culling mask; Hide puts the
		// saved mask back.
		_oldCameraCullingMask = Camera.main.cullingMask;
		Camera.main.cullingMask = LevelCamera.Instance.NeutralCullingMask;
	}

	public void Hide()
	{
		// An empty id makes GetPage return null, so the coroutine hides the current page and shows
		// none.
		ChangePage(string.Empty);
		
		// Workaround for unity lack of hierarchial enable/disable
		Background.GetComponent<CanvasGroup>().alpha = 0;
		Vignette.GetComponent<CanvasGroup>().alpha = 0;
		ButtonsPanel.SetActive(false);
		ContentPanel.SetActive(false);
		CursorTransform.gameObject.SetActive(false);
		
		_isShowing = false;
		
		Screen.lockCursor = true;

		if (_oldCameraCullingMask != 0)
		{
			Camera.main.cullingMask = _oldCameraCullingMask;
		}
	}

	public GameObject GetPage(string pageId)
	{
		// The empty id is handled first; any other id is looked up at ContentPanel/pages/<id>, and
		// a missing page gives null.
		if (pageId == string.Empty)
		{
			return null;
		}

		Transform pageT = ContentPanel.transform.FindChild("pages/" + pageId);

		if (pageT != null)
		{
			return pageT.gameObject;
		}

		return null;
	}

	public void ChangePage(string pageId)
	{
		// The coroutine is started by name so that StopCoroutine by name can stop it; this way
		// only one page change runs at a time.
		StopCoroutine("ChangePageAsync");
		StartCoroutine("ChangePageAsync", pageId);
	}

	IEnumerator ChangePageAsync(string pageId)
	{
		// "root" is an alias for whatever root page Show last set.
		if (pageId == "root")
		{
			pageId = _rootPageId;
		}

		// Save selection of old page and all dialog stuff
		if (_currentPage != null)
		{
			// Each page is expected to carry a SelectionSaver; it is used without a null check.
			_currentPage.GetComponent<SelectionSaver>().SaveSelection();
		}
		
		foreach (Button button in GetComponentsInChildren<Button>())
		{
			button.onClick.RemoveListener(PlaySelectSound);
		}
		
		foreach (Toggle toggle in GetComponentsInChildren<Toggle>())
		{
			toggle.onValueChanged.RemoveListener(PlaySelectSound);
		}
		
		ClearSelection();

		// Sets the flag, waits one frame so the Animator enters the transition, then waits while
		// HidePage is the current layer-0 transition.
		_animator.SetBool(_isPageShowingAnimParam, false);
		yield return null;

		while (_animator.GetAnimatorTransitionInfo(0).userNameHash == _hidePageAnimTransition)
		{
			yield return null;
		}

		if (_currentPage != null)
		{
			// Must run before the page is deactivated and before _currentPage is reassigned,
			// because UnpopulatePage returns the buttons to that page.
			UnpopulatePage();
			_currentPage.SendMessage("OnPageHidden", SendMessageOptions.DontRequireReceiver);
			_currentPage.gameObject.SetActive(false);
		}

		_currentPage = GetPage(pageId);
		
		if (_currentPage != null)
		{
			// Activate page
			_currentPage.gameObject.SetActive(true);
			// Buttons are moved in and text is localized, then one frame passes before OnPageShown
			// is sent.
			PopulatePage();
			Localize(_currentPage);
			yield return null;

			_currentPage.SendMessage("OnPageShown", SendMessageOptions.DontRequireReceiver);
			
			// Update sounds
			foreach (Button button in GetComponentsInChildren<Button>())
			{
				// Removing before adding keeps one sound listener per control, even when a control
				// already had one.
				button.onClick.RemoveListener(PlaySelectSound);
				button.onClick.AddListener(PlaySelectSound);
			}
			
			foreach (Toggle toggle in GetComponentsInChildren<Toggle>())
			{
				toggle.onValueChanged.RemoveListener(PlaySelectSound);
				toggle.onValueChanged.AddListener(PlaySelectSound);
			}
		}

		// Show
		_animator.SetBool(_isPageShowingAnimParam, true);
		yield return null;
		
		while (_animator.GetAnimatorTransitionInfo(0).userNameHash == _showPageAnimTransition)
		{
			yield return null;
		}

		// Load selection
		if (_currentPage != null && _selectionMode == SelectionMode.Axis && !_isShowingDialog)
		{
			_currentPage.GetComponent<SelectionSaver>().LoadSelection();
		}

		// Restores the volume that the back-button shortcut in Update sets to zero.
		GetComponent<AudioSource>().volume = 1;
	}

	private void PopulatePage()
	{
		if (_currentPage == null)
		{
			return;
		}

		// Title
		Transform titleT = _currentPage.transform.FindChild("title");

		if (titleT != null)
		{
			// The title key is "title." followed by the page name.
			titleT.GetComponent<LocalizedText>().LocalizationKey = "title." + _currentPage.name;
		}

		// Buttons
		Transform itemsT = _currentPage.transform.FindChild("buttons");
		RectTransform buttonsPanelT = ButtonsPanel.GetComponent<RectTransform>();
		
		// GetChild(0) is taken again on each pass, because SetParent removes the child from
		// itemsT; the loop ends when the page's "buttons" child is empty.
		while (itemsT.childCount > 0)
		{
			Transform item = itemsT.GetChild(0);
			item.SetParent(buttonsPanelT);
			item.localPosition = Vector3.zero;
			item.localRotation = Quaternion.identity;
		}
		
		Vector2 sizeDelta = buttonsPanelT.sizeDelta;
		
		// Spacing is counted once more than the buttons: spacing 10, ButtonHeight 50 and 3 buttons
		// give 10*4 + 50*3 = 190.
		sizeDelta.y = ButtonsPanel.GetComponent<VerticalLayoutGroup>().spacing * (buttonsPanelT.childCount + 1) + ButtonHeight * buttonsPanelT.childCount;
		
		buttonsPanelT.sizeDelta = sizeDelta;
	}
	
	private void PlaySelectSound()
	{
		// A sound still within its first 0.1 s is not restarted, so a burst of events does not
		// keep cutting it off.
		if (!audio.isPlaying || audio.time > 0.1f)
		{
			audio.Play();
		}
	}
	
	private void PlaySelectSound(bool b)
	{
		if (!audio.isPlaying || audio.time > 0.1f)
		{
			audio.Play();
		}
	}

	private void UnpopulatePage()
	{
		Transform itemsT = _currentPage.transform.FindChild("buttons");
		RectTransform buttonsPanelT = ButtonsPanel.GetComponent<RectTransform>();
		
		// Moves every child of ButtonsPanel back under the page's "buttons" child.
		while (buttonsPanelT.childCount > 0)
		{
			Transform item = buttonsPanelT.GetChild(0);
			item.SetParent(itemsT);
		}
	}

	public void ShowYesNoDialog(string messageId, Action yesAction, Action noAction, float timeLimit = 0, bool isImmersive = false)
	{
		// The message key is "message." followed by messageId.
		string messageText = Localizer.GetString("message." + messageId);

		_dialogYesAction = yesAction;
		_dialogNoAction = noAction;
		_dialogOkAction = null;
		_dialogTimeLimit = timeLimit;
		_dialogTimeLeft = _dialogTimeLimit;
		_dialogMessageId = messageId;
		_isDialogImmersive = isImmersive;
		
		RectTransform dialogBox = Dialog.transform.FindChild("box") as RectTransform;
		dialogBox.FindChild("message").GetComponent<Text>().text = messageText;

		// The countdown row is shown only for a timed dialog, by choosing the full or the reduced
		// box height.
		if (timeLimit != 0)
		{
			dialogBox.sizeDelta = new Vector2(dialogBox.sizeDelta.x, _fullDialogHeight);
		}
		else
		{
			dialogBox.sizeDelta = new Vector2(dialogBox.sizeDelta.x, _reducedDialogHeight);
		}

		dialogBox.FindChild("ok_buttons").gameObject.SetActive(false);
		dialogBox.FindChild("yes_no_buttons").gameObject.SetActive(true);
		
		StartCoroutine("ShowDialogAsync");
	}

	public void ShowOKDialog(string messageId, Action okAction = null, bool isImmersive = false)
	{
		string messageText = Localizer.GetString("message." + messageId);
		
		_dialogOkAction = okAction;
		_dialogYesAction = null;
		_dialogNoAction = null;
		_dialogTimeLimit = 0;
		_dialogTimeLeft = 0;
		_dialogMessageId = messageId;
		_isDialogImmersive = isImmersive;
		
		RectTransform dialogBox = Dialog.transform.FindChild("box") as RectTransform;
		dialogBox.FindChild("message").GetComponent<Text>().text = messageText;
		
		dialogBox.sizeDelta = new Vector2(dialogBox.sizeDelta.x, _reducedDialogHeight);
		dialogBox.FindChild("yes_no_buttons").gameObject.SetActive(false);
		dialogBox.FindChild("ok_buttons").gameObject.SetActive(true);

		StartCoroutine("ShowDialogAsync");
	}

	private IEnumerator ShowDialogAsync()
	{
		
		// Save page selection and remove button sounds
		if (_currentPage != null)
		{
			_currentPage.GetComponent<SelectionSaver>().SaveSelection();
		}
		
		// Page buttons lose their sound listener and are disabled, so that only the dialog's
		// buttons respond.
		Button[] buttons = ButtonsPanel.GetComponentsInChildren<Button>();
		
		foreach (Button button in buttons)
		{
			button.onClick.RemoveListener(PlaySelectSound);
			button.enabled = false;
		}
		
		ClearSelection();

		// Show dialog
		_isShowingDialog = true;

		Dialog.SetActive(true);
		Localize(Dialog);

		_animator.SetBool(_isDialogShowingAnimParam, true);
		yield return null;

		// Music is silenced after the first frame of the transition.
		if (_isDialogImmersive)
		{
			_oldMusicTargetVolume = MusicManager.Instance.TargetVolume;
			MusicManager.Instance.TargetVolume = 0;
		}

		while (_animator.GetAnimatorTransitionInfo(1).userNameHash == _showDialogAnimTransition)
		{
			if (_isDialogImmersive)
			{
				// Alpha is normalizedTime*1.5 clamped to 1, so the overlay is fully black
				// two-thirds of the way through; for example, time 0.4 gives alpha 0.6.
				Dialog.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp01(_animator.GetAnimatorTransitionInfo(1).normalizedTime * 1.5f));
			}

			yield return null;
		}

		if (_isDialogImmersive)
		{
			Dialog.GetComponent<Image>().color = Color.black;
		}
		
		// The default button is selected, then cleared again in pointer mode so that no button
		// looks highlighted.
		LoadDialogSelection();
		
		if (_selectionMode == SelectionMode.Pointer)
		{
			ClearSelection();
		}
		
		foreach (Button button in Dialog.GetComponentsInChildren<Button>())
		{
			button.onClick.RemoveListener(PlaySelectSound);
			button.onClick.AddListener(PlaySelectSound);
		}
		
		// HACK
		ButtonsPanel.SetActive(false);
		ButtonsPanel.SetActive(true);
	}
	
	private void LoadDialogSelection()
	{
		GameObject initialItem = null;
		
		// A yes/no dialog focuses the No button first; an OK dialog focuses its OK button.
		if (_dialogYesAction != null || _dialogNoAction != null)
		{
			initialItem = Dialog.transform.FindChild("box/yes_no_buttons/no_button").gameObject;
		}
		else
		{
			initialItem = Dialog.transform.FindChild("box/ok_buttons/ok_button").gameObject;
		}
		
		EventSystem.current.SetSelectedGameObject(initialItem);
	}

	public void ConfirmDialog()
	{
		StartCoroutine("ConfirmDialogAsync");
	}
	
	private IEnumerator ConfirmDialogAsync()
	{
		// Does nothing if no dialog is open; otherwise it waits for the whole hide, so the
		// callback runs after the page selection has been restored.
		if (!_isShowingDialog)
		{
			yield break;
		}

		yield return StartCoroutine("HideDialogAsync");

		// The OK action is checked first; each action is cleared after it runs, so it fires once.
		if (_dialogOkAction != null)
		{
			_dialogOkAction();
			_dialogOkAction = null;
		}
		else if (_dialogYesAction != null)
		{
			_dialogYesAction();
			_dialogYesAction = null;
			if( _dialogMessageId == "exit")
				yield break;
		}
	}
	
	public void CancelDialog()
	{
		StartCoroutine("CancelDialogAsync");
	}
	
	private IEnumerator CancelDialogAsync()
	{
		if (!_isShowingDialog)
		{
			yield break;
		}
		
		yield return StartCoroutine("HideDialogAsync");
		
		if (_dialogNoAction != null)
		{
			_dialogNoAction();
			_dialogNoAction = null;
		}
	}

	private void HideDialog()
	{
		StartCoroutine("HideDialogAsync");
	}

	private IEnumerator HideDialogAsync()
	{
		ClearSelection();

		// Hide dialog
		_animator.SetBool(_isDialogShowingAnimParam, false);

		// Music is restored at the start of the hide, not at its end.
		if (_isDialogImmersive)
		{
			MusicManager.Instance.TargetVolume = _oldMusicTargetVolume;
		}

		yield return null;

		while (_animator.GetAnimatorTransitionInfo(1).userNameHash == _hideDialogAnimTransition)
		{
			if (_isDialogImmersive)
			{
				// Alpha runs as 1 - normalizedTime*1.5; for example, time 0.4 gives 0.4, and the
				// overlay is clear from two-thirds on.
				Dialog.GetComponent<Image>().color = new Color(0, 0, 0, Mathf.Clamp01(1 - _animator.GetAnimatorTransitionInfo(1).normalizedTime * 1.5f));
			}

			yield return null;
		}

		// The overlay is reset to transparent, so the next non-immersive dialog does not start
		// dark.
		Dialog.GetComponent<Image>().color = new Color(0, 0, 0, 0);
		Dialog.SetActive(false);
		
		// Enable buttons and restore selection
		Button[] buttons = ButtonsPanel.GetComponentsInChildren<Button>();
		
		foreach (Button button in buttons)
		{
			button.enabled = true;
		}
		
		if (_currentPage != null && _selectionMode == SelectionMode.Axis)
		{
			_currentPage.GetComponent<SelectionSaver>().LoadSelection();
		}
		
		// Cleared last, so Update keeps handling the dialog until the page is fully restored.
		_isShowingDialog = false;
	}
	
	public void Lock()
	{
		// While locked, Update skips all input handling but still drives Soften.
		GetComponent<EventSystem>().enabled = false;
		CursorTransform.gameObject.SetActive(false);
		_isLocked = true;
	}
	
	public void Unlock()
	{
		GetComponent<EventSystem>().enabled = true;
		
		// Only pointer mode brings the cursor back; axis mode keeps it hidden.
		if (_selectionMode == SelectionMode.Pointer)
		{
			if (EventSystem.current != null)
			{
				EventSystem.current.SetSelectedGameObject(null);
			}
			
			CursorTransform.gameObject.SetActive(true);
		}
		
		_isLocked = false;
	}

	private void ClearSelection()
	{
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(null, null);
		}
	}

	private void Localize(GameObject go = null)
	{
		if (go == null)
		{
			go = gameObject;
		}
		
		// Passing true also reaches inactive children, so hidden pages and dialogs get their text.
		LocalizedText[] localizedTexts = go.GetComponentsInChildren<LocalizedText>(true);
		
		foreach (LocalizedText localizedText in localizedTexts)
		{
			localizedText.Localize();
		}
	}
	
	public void GoToWebsite()
	{
		Application.OpenURL("http://www.studio.example");
	}
	
	void Update()
	{			
		if (_isShowing && !_isLocked)
		{
			// Switch from axis mode, to pointer mode
			if (_selectionMode == SelectionMode.Axis)
			{
				if (_prevMousePos != Input.mousePosition)
				{
					if (EventSystem.current != null)
					{
						EventSystem.current.SetSelectedGameObject(null);
					}
					
					_selectionMode = SelectionMode.Pointer;
					CursorTransform.gameObject.SetActive(true);
				}
			}
			
			// Switch from pointer mode, to axis mode
			else if (_selectionMode == SelectionMode.Pointer)
			{
				// Any nonzero axis input switches back to axis mode.
				if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
				{
					_selectionMode = SelectionMode.Axis;
					CursorTransform.gameObject.SetActive(false);
					
					// Set initial selected button when switching to axis mode
					if (EventSystem.current != null)
					{
						if (_isShowingDialog)
						{
							if (EventSystem.current.currentSelectedGameObject == null)
							{
								LoadDialogSelection();
							}
						}
						
						else if (_currentPage != null && (EventSystem.current.currentSelectedGameObject == null || !EventSystem.current.currentSelectedGameObject.transform.IsChildOf(_currentPage.transform)))
						{
							SelectionSaver selectionSaver = _currentPage.GetComponent<SelectionSaver>();
							
							if (selectionSaver != null)
							{
								EventSystem.current.SetSelectedGameObject(selectionSaver.InitialSelection);
							}
						}
					}
				}
			}
			
			// Special dialog stuff
			if (_isShowingDialog)
			{
				// Cancel
				if (Controls.Canceled)
				{
					// The cancel input closes the dialog the same way as the No button.
					CancelDialog();
				}

				// Countdown
				if (_dialogTimeLimit != 0)
				{
					// Expiry counts as a cancel, so the no action runs. The limit is cleared so the
					// cancel starts once, not on every frame of the hide.
					if (_dialogTimeLeft <= 0)
					{
						_dialogTimeLimit = 0;
						CancelDialog();
					}

					// Rounds up, so 2.3 seconds left shows "3".
					_dialogCountdownText.text = Mathf.CeilToInt(_dialogTimeLeft).ToString();
					_dialogTimeLeft -= Time.unscaledDeltaTime;
				}
				else
				{
					_dialogCountdownText.text = string.Empty;
				}
			}
			
			// Cancel without dialog (go back)
			else if (Controls.Canceled)
			{
				Transform backButtonT = ButtonsPanel.transform.FindChild("back_button");
				
				if (backButtonT != null)
				{
					// Mutes this menu's AudioSource so the back click makes no sound;
					// ChangePageAsync sets the volume back to 1 when it finishes.
					GetComponent<AudioSource>().volume = 0;
					backButtonT.GetComponent<Button>().onClick.Invoke();
				}
			}
			
			// Update menu pointer
			_prevMousePos = Input.mousePosition;
			// Scales mouse pixels by the reference height: with a reference height of 1080 on a
			// 720-pixel screen, (360, 240) maps to (540, 360).
			CursorTransform.anchoredPosition = (Vector2)Input.mousePosition * _cursorRegion.y / Screen.height;
		}
		
		// Soften
		if (_isShowing)
		{
			// The menu sets its own blur each frame without edge blur; when it is hidden, the
			// captured intensity and edge blur are restored.
			_soften.Intensity = MenuSoftenIntensity;
			_soften.EnableEdgeBlur = false;
		}
		else
		{
			_soften.Intensity = _originalSoftenIntensity;
			_soften.EnableEdgeBlur = true;
		}
	}
	
	private void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
	{
		// Sets the vignette alpha from the current Game config, as Show does.
		Vignette.GetComponent<CanvasGroup>().alpha = Game.Instance.Config.Video.Advanced.Vignette ? 1 : 0;
	}
}
