/*
 * Drives the in-game heads-up display: a crosshair that spins while Terminal.IsNetworkBusy is set,
 * a vignette tinted by the smoothed dimension ratio, a goal marker pinned over the level goal for
 * a timed window, an action counter, and an instructions popup whose text names the current input
 * bindings. Other scripts reach the live instance through Instance and call ShowInstructions and
 * HideInstructions. Both calls stop any running instruction animation before starting the new one,
 * so the two scale animations never run together. Update refreshes every element each frame, while
 * LateUpdate advances the clock that the goal marker's timing reads. The canvas renders through a
 * child camera of the main camera, found in OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

public class HUD : MonoBehaviour
{
    /// <summary>
    /// Seconds of accumulated HUD time before the goal marker grows in; GoalMarkerDuration is how
    /// long after that point it starts shrinking away.
    /// </summary>
    public float GoalMarkerDelay;
    public float GoalMarkerDuration;

    public Image Crosshair;
    public Image GoalMarker;
    public Image Instructions;
    public Image Vignette;

    public GameObject ActionsWidget;
    public Text ActionsText;

    public Sprite PositiveCrosshairSprite;
    public Sprite NegativeCrosshairSprite;
    public Color PositiveVignetteColor;
    public Color NegativeVignetteColor;
    /// <summary>
    /// Degrees per second, applied with unscaled time.
    /// </summary>
    public float CrosshairSpinSpeed;

    /// <summary>
    /// Points at the first HUD to wake; later ones never replace it, and it is cleared only when
    /// that same HUD is destroyed.
    /// </summary>
    public static HUD Instance { get { return _instance; } }

    private void Awake()
    {
        if (_instance == null)
            _instance = this;

        // Cached once because UpdateGoalMarker and UpdateCrosshair use these every frame.
        _rectTransform = GetComponent<RectTransform>();
        _goalMarkerRectTransform = GoalMarker.GetComponent<RectTransform>();
        _crosshairRectTransform = Crosshair.GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        // The canvas must render through this child camera so that UpdateGoalMarker can convert
        // main-camera screen points into canvas space.
        _uiCamera = Camera.main.transform.FindChild("ui_camera").camera;
        GetComponent<Canvas>().worldCamera = _uiCamera;
        // Built once per enable, so the counter reads for example "3 / 10" when the level requires
        // 10 actions.
        _actionsSuffix = " / " + Game.Instance.GetLevelRequiredActions(Level.Instance.LevelIndex);

        Show();
    }

    private void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    public void Show()
    {
        // Visibility is toggled only through the CanvasGroup alpha, so the HUD keeps updating
        // while hidden.
        GetComponent<CanvasGroup>().alpha = 1.0f;

        if (Instructions.gameObject.activeSelf)
        {
            RefreshInstructions();
        }

        // Passing true includes inactive children, so hidden elements are localized too.
        foreach (LocalizedText element in GetComponentsInChildren<LocalizedText>(true))
        {
            element.Localize();
        }

        ActionsWidget.SetActive(Game.Instance.Config.Gameplay.ShowActions);
    }

    public void Hide()
    {
        GetComponent<CanvasGroup>().alpha = 0;
    }

    /// <summary>
    /// Any value other than Positive or Negative leaves the current sprite in place.
    /// </summary>
    public void SetCrosshairDimension(Dimension dimension)
    {
        if (dimension == Dimension.Positive)
        {
            Crosshair.sprite = PositiveCrosshairSprite;
        }
        else if (dimension == Dimension.Negative)
        {
            Crosshair.sprite = NegativeCrosshairSprite;
        }
    }

    /// <summary>
    /// Coroutines are started and stopped by name because Unity's StopCoroutine(string) only halts
    /// coroutines started with the string overload. Stopping both first lets the new animation
    /// start from whatever scale the interrupted one left.
    /// </summary>
    public void ShowInstructions(string instructionsKey)
    {
        StopCoroutine("ShowInstructionsAsync");
        StopCoroutine("HideInstructionsAsync");
        StartCoroutine("ShowInstructionsAsync", instructionsKey);
    }

    public void HideInstructions()
    {
        StopCoroutine("ShowInstructionsAsync");
        StopCoroutine("HideInstructionsAsync");
        StartCoroutine("HideInstructionsAsync");
    }

    private void ShowGoalMarker()
    {
        StartCoroutine("ShowGoalMarkerAsync");
    }

    private void HideGoalMarker()
    {
        StartCoroutine("HideGoalMarkerAsync");
    }

    private IEnumerator ShowGoalMarkerAsync()
    {
        GoalMarker.gameObject.SetActive(true);

        RectTransform goalMarkerTransform = GoalMarker.GetComponent<RectTransform>();
        // Starting from the current scale lets a show that follows an interrupted hide continue
        // from there; at 10 per second a full grow takes about 0.1 s.
        float progress = goalMarkerTransform.localScale.x;

        while (progress < 1.0f)
        {
            goalMarkerTransform.localScale = new Vector3(progress, 1, 1);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10);

            yield return null;
        }

        // The loop exits once progress reaches 1 without writing that value, so the exact final
        // scale is set here.
        goalMarkerTransform.localScale = Vector3.one;
    }

    private IEnumerator HideGoalMarkerAsync()
    {
        RectTransform goalMarkerTransform = GoalMarker.GetComponent<RectTransform>();
        // Progress is measured from full size, so a marker left at scale 0.6 starts at 0.4 and
        // shrinks to zero in about 0.06 s.
        float progress = 1 - goalMarkerTransform.localScale.x;

        while (progress < 1.0f)
        {
            goalMarkerTransform.localScale = new Vector3(1 - progress, 1, 1);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10);

            yield return null;
        }

        goalMarkerTransform.localScale = Vector3.zero;
        // Deactivating ends the per-frame positioning in UpdateGoalMarker.
        GoalMarker.gameObject.SetActive(false);
    }

    private IEnumerator ShowInstructionsAsync(String instructionsKey)
    {
        Instructions.gameObject.SetActive(true);

        // Only set these after activation, so localization kicks in
        _instructionsKey = instructionsKey;
        RefreshInstructions();

        RectTransform instructionsTransform = Instructions.GetComponent<RectTransform>();
        // Resumes from the current scale, as the goal marker animation does.
        float progress = instructionsTransform.localScale.x;

        while (progress < 1.0f)
        {
            instructionsTransform.localScale = new Vector3(progress, 1, 1);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10);

            yield return null;
        }

        instructionsTransform.localScale = Vector3.one;
    }

    private IEnumerator HideInstructionsAsync()
    {
        RectTransform instructionsTransform = Instructions.GetComponent<RectTransform>();
        float progress = 1 - instructionsTransform.localScale.x;

        while (progress < 1.0f)
        {
            instructionsTransform.localScale = new Vector3(1 - progress, 1, 1);
            progress = Mathf.Clamp01(progress + Time.deltaTime * 10);

            yield return null;
        }

        instructionsTransform.localScale = Vector3.zero;
        // Once inactive, Show and the config handlers no longer rebuild the text.
        Instructions.gameObject.SetActive(false);
    }

    private void RefreshInstructions()
    {
        // The label comes from the "popup." key plus a colon and two spaces, followed by the
        // binding description chosen below; a key not handled below gets only the label.
        string text = Localizer.GetString("popup." + _instructionsKey) + ":  ";

        GameKeyboardMouseConfig keyboardMouse = Game.Instance.Config.Controls.KeyboardMouse;
        GameGamepadConfig gamepad = Game.Instance.Config.Controls.Gamepad;

        if (_instructionsKey == "look")
        {
            if (Controls.LastUsedModality == ControlsModality.Gamepad)
            {
                // The set drops duplicate axis indices. If up and down share axis 4 and right and
                // left share axis 3, the text lists two numbers rather than four, in the set's
                // enumeration order.
                var stickIndices = new HashSet<int>();
                {
                    stickIndices.Add(gamepad.LookUp.Index);
                    stickIndices.Add(gamepad.LookDown.Index);
                    stickIndices.Add(gamepad.LookRight.Index);
                    stickIndices.Add(gamepad.LookLeft.Index);
                }
                text += Localizer.GetString("popup.axes") + " " + String.Join(", ", stickIndices.Select(i => i.ToString()).ToArray());
            }
            else
            {
                text += Localizer.GetString("popup.mouse");
            }
        }
        else if (_instructionsKey == "move")
        {
            if (Controls.LastUsedModality == ControlsModality.Gamepad)
            {
                var stickIndices = new HashSet<int>();
                {
                    stickIndices.Add(gamepad.MoveForward.Index);
                    stickIndices.Add(gamepad.MoveBack.Index);
                    stickIndices.Add(gamepad.MoveRight.Index);
                    stickIndices.Add(gamepad.MoveLeft.Index);
                }
                text += Localizer.GetString("popup.axes") + " " + String.Join(", ", stickIndices.Select(i => i.ToString()).ToArray());
            }
            else
            {
                // Keyboard movement is listed as forward, left, back, right, separated by commas
                // with no spaces.
                text += Localizer.GetFriendlyInputString(keyboardMouse.MoveForward) + ",";
                text += Localizer.GetFriendlyInputString(keyboardMouse.MoveLeft) + ",";
                text += Localizer.GetFriendlyInputString(keyboardMouse.MoveBack) + ",";
                text += Localizer.GetFriendlyInputString(keyboardMouse.MoveRight);
            }
        }
        else if (_instructionsKey == "jump")
        {
            if (Controls.LastUsedModality == ControlsModality.Gamepad)
            {
                text += Localizer.GetFriendlyInputString(gamepad.Jump);
            }
            else
            {
                text += Localizer.GetFriendlyInputString(keyboardMouse.Jump);
            }
        }
        else if (_instructionsKey == "use")
        {
            if (Controls.LastUsedModality == ControlsModality.Gamepad)
            {
                text += Localizer.GetFriendlyInputString(gamepad.Use);
            }
            else
            {
                text += Localizer.GetFriendlyInputString(keyboardMouse.Use);
            }
        }
        else if (_instructionsKey == "pause")
        {
            if (Controls.LastUsedModality == ControlsModality.Gamepad)
            {
                text += Localizer.GetFriendlyInputString(gamepad.Pause);
            }
            else
            {
                // Keyboard pause is always shown as escape rather than read from the keyboard
                // config.
                text += Localizer.GetFriendlyInputString("escape");
            }
        }

        // The text goes to the first Text component under the panel.
        Instructions.GetComponentInChildren<Text>().text = text;
    }

    private void OnUIConfigApplied()
    {
        // As in Show, a hidden panel is rebuilt when ShowInstructionsAsync activates it.
        if (Instructions.gameObject.activeSelf)
        {
            RefreshInstructions();
        }
    }

    private void OnKeyboardMouseConfigApplied()
    {
        // Rebuilds visible text so that newly bound keys show at once.
        if (Instructions.gameObject.activeSelf)
        {
            RefreshInstructions();
        }
    }

    private void Update()
    {
        UpdateCrosshair();
        UpdateVignette();
        UpdateGoalMarker();
        UpdateActions();
    }

    private void LateUpdate()
    {
        // Because the clock advances after Update, UpdateGoalMarker sees _time as the time before
        // this frame and _time + dt as the time after it.
        _time += Time.deltaTime;
    }

    private void UpdateCrosshair()
    {
        if (Terminal.IsNetworkBusy)
        {
            // Unscaled time keeps the spin going even when the time scale is zero.
            _crosshairRectTransform.Rotate(0, 0, CrosshairSpinSpeed * Time.unscaledDeltaTime);
        }
        else
        {
            _crosshairRectTransform.localRotation = Quaternion.identity;
        }
    }

    private void UpdateGoalMarker()
    {
        float dt = Time.deltaTime;

        float preTime = _time;
        float postTime = _time + dt;

        // Each threshold fires only on the one frame whose interval crosses it. With
        // GoalMarkerDelay 2, _time 1.98 and dt 0.03, postTime 2.01 crosses the threshold and the
        // marker is shown once.
        if (preTime < GoalMarkerDelay && postTime >= GoalMarkerDelay)
            ShowGoalMarker();
        else if (preTime < GoalMarkerDelay + GoalMarkerDuration && postTime >= GoalMarkerDelay + GoalMarkerDuration)
            HideGoalMarker();

        if (GoalMarker.gameObject.activeSelf)
        {
            Transform goal = LevelGoal.Instance.transform;

            // A positive dot product with the UI camera's forward axis means the goal is in front;
            // points behind the camera would project to a mirrored screen position.
            bool inFront = Vector3.Dot(goal.position - _uiCamera.transform.position, _uiCamera.transform.forward) > 0;

            if (inFront)
            {
                GoalMarker.enabled = true;
                // The marker sits MarkerHeight above the goal along the goal's own up axis.
                Vector3 goalPosition = goal.position + goal.up * LevelGoal.Instance.MarkerHeight;
                Vector2 screenPosition = Vector2.zero;

                // The point is projected with the main camera, then mapped into this canvas's
                // local space through the UI camera, which gives the anchored position.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _rectTransform,
                    RectTransformUtility.WorldToScreenPoint(Camera.main, goalPosition),
                    _uiCamera,
                    out screenPosition);
                        
                _goalMarkerRectTransform.anchoredPosition = screenPosition;
            } else {
              // Only the image is hidden, so the marker shows again once the goal is in front.
              GoalMarker.enabled = false;
            }
        }
    }

    private void UpdateVignette()
    {
        GameAdvancedVideoConfig advancedVideoConfig = Game.Instance.Config.Video.Advanced;

        // Keeps the vignette's active state in step with the config every frame, calling SetActive
        // only when the two differ.
        if (Vignette.gameObject.activeSelf)
        {
            if (!advancedVideoConfig.Vignette)
            {
                Vignette.gameObject.SetActive(false);
            }
        } else {
            if (advancedVideoConfig.Vignette)
            {
                Vignette.gameObject.SetActive(true);
            }
        }

        float dimension = DimensionalAmbience.Instance.RatioSmoothedDimension;
        // A ratio of 0 gives the negative color, 1 gives the positive color, and 0.5 gives an even
        // mix.
        Vignette.color = Color.Lerp(NegativeVignetteColor, PositiveVignetteColor, dimension);
    }

    private void UpdateActions()
    {
        GameGameplayConfig gameplayConfig = Game.Instance.Config.Gameplay;

        if (gameplayConfig.ShowActions)
        {
            // Read every frame so the count stays current while shown.
            ActionsText.text = Level.Instance.Statistics.NumTerminalActivations + _actionsSuffix;
        }
    }

    private void OnAdvancedVideoConfigApplied(GameAdvancedVideoConfig advancedVideoConfig)
    {
        // Applies the setting at once, rather than waiting for UpdateVignette on the next frame.
        Vignette.gameObject.SetActive(advancedVideoConfig.Vignette);
    }

    private static HUD _instance;
    private Camera _uiCamera;

    /// <summary>
    /// Seconds of scaled time since this HUD was created, advanced in LateUpdate.
    /// </summary>
    private float _time;
    private RectTransform _rectTransform;
    private RectTransform _goalMarkerRectTransform;
    private RectTransform _crosshairRectTransform;
    /// <summary>
    /// Kept so that Show and the config handlers can rebuild the same popup's text.
    /// </summary>
    private string _instructionsKey;
    private bool _isCrosshairSpinning;
    private String _actionsSuffix;
}
