/*
 * Checks the menu from the program's start through page changes and dialogs by driving clicks,
 * keys, the mouse and axes through the test host, then reading GameMenu's state and UI objects by
 * name. Most tests begin at the home page through StartToHome, while the first runs the whole
 * start from the splash scene. Dialogs are shown by direct GameMenu calls with counting callbacks,
 * so each test can see which action ran and how often.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The start from the first scene to the home menu, and the menu's pages and dialogs.
/// </summary>
public class MenuTests : GameTest
{
    static string[] PanelButtons()
    {
        // Names of the buttons now under the shared buttons panel, in hierarchy order, showing
        // which page's buttons were moved in.
        return GameMenu.Instance.ButtonsPanel.GetComponentsInChildren<Button>().Select(b => b.name).ToArray();
    }

    [Fact]
    public void TheGameStartsWithTheSplashThenShowsTheHomeMenu()
    {
        Driver.Start();

        // The splash must appear within 10 frames and the menu scene within 200 more; RunUntilHome
        // then waits for the home page.
        Assert.True(Host.RunUntil(() => SplashScreen.Instance != null, 10));
        Assert.Equal("splash", Application.loadedLevelName);
        Assert.True(Host.RunUntil(() => Application.loadedLevelName == "menu", 200));
        Assert.True(Driver.RunUntilHome());

        Assert.Equal(new[] { "play_button", "website_button", "exit_button" }, PanelButtons());
        Assert.Equal("Home", GameMenu.Instance.CurrentPage.transform.FindChild("title").GetComponent<Text>().text);
        Assert.Equal(1f, Wiper.Instance.Openness);
        // The start writes the settings file with a music volume of 0.6.
        Assert.Equal(0.6f, UJeli.Load("Parallax.ini")["Audio"]["MusicVolume"].FloatValue);
    }

    [Fact]
    public void TheSettingsFileIsAppliedAtTheStart()
    {
        // Each pair replaces the first text with the second in the settings file before the start,
        // so the field of view becomes 90 and the colour scheme index 0.
        StartWithEdits("FieldOfView = 70", "FieldOfView = 90", "ColorSchemeIndex = 1", "ColorSchemeIndex = 0");
        Assert.True(Driver.RunUntilHome());

        Assert.Equal(90f, Camera.main.fieldOfView);
        Assert.Same(Camera.main.GetComponent<ColorManager>().ColorSchemes[0], ColorManager.Instance.ActiveColorScheme);
    }

    [Fact]
    public void ChangingPageMovesItsButtonsIntoThePanelAndEscapeGoesBack()
    {
        StartToHome();

        Assert.True(Driver.Click("play_button"));
        Host.Frames(3);

        Assert.Equal("play", GameMenu.Instance.CurrentPageID);
        Assert.Equal(new[] { "level_button", "back_button" }, PanelButtons());
        // The panel height for two buttons is 10 × 3 + 50 × 2 = 130: three gaps of 10 around two
        // buttons of 50.
        Assert.Equal(10 * 3 + 50 * 2, ((RectTransform)GameMenu.Instance.ButtonsPanel.transform).sizeDelta.y);
        // The home page's three buttons are back under its own buttons child rather than left in
        // the panel.
        Assert.Equal(3, GameMenu.Instance.GetPage("home").transform.FindChild("buttons").childCount);

        Driver.Hold(1, "escape");
        Host.Frames(3);

        Assert.Equal("home", GameMenu.Instance.CurrentPageID);
        Assert.Equal(new[] { "play_button", "website_button", "exit_button" }, PanelButtons());
    }

    [Fact]
    public void ATimedYesNoDialogCountsDownAndRunsItsNoActionAtZero()
    {
        StartToHome();
        int yes = 0, no = 0;

        // With a 2 s limit the countdown shows whole seconds left, 2 at first and 1 after 1.5 s;
        // the no action runs once time runs out.
        GameMenu.Instance.ShowYesNoDialog("exit", () => yes++, () => no++, 2f);
        Host.Frames(2);

        Assert.True(GameMenu.Instance.IsShowingDialog);
        Assert.Equal("Do you really want to quit?", GameMenu.Instance.Dialog.transform.FindChild("box/message").GetComponent<Text>().text);
        Assert.Equal("2", GameMenu.Instance.Dialog.transform.FindChild("box/countdown").GetComponent<Text>().text);
        Frames(1.5f);
        Assert.Equal("1", GameMenu.Instance.Dialog.transform.FindChild("box/countdown").GetComponent<Text>().text);
        Assert.Equal(0, no);

        Frames(1f);

        Assert.Equal(1, no);
        Assert.Equal(0, yes);
        Assert.False(GameMenu.Instance.IsShowingDialog);
        Assert.False(GameMenu.Instance.Dialog.activeSelf);

        // An OK dialog after it has no time limit.
        GameMenu.Instance.ShowOKDialog("exit");
        Frames(3f);
        Assert.True(GameMenu.Instance.IsShowingDialog);
        // An empty countdown means no time limit, and the dialog is still open after 3 s.
        Assert.Equal("", GameMenu.Instance.Dialog.transform.FindChild("box/countdown").GetComponent<Text>().text);
    }

    [Fact]
    public void ADialogsConfirmRunsItsOwnActionOnceAndNoneOfTheDialogBefore()
    {
        StartToHome();
        int ok = 0, yes = 0, no = 0;

        GameMenu.Instance.ShowOKDialog("exit", () => ok++);
        Host.Frames(2);
        // Clicking ok runs the action and closes the dialog, so the later ConfirmDialog finds
        // nothing to run and ok stays at 1.
        Assert.True(Driver.Click("ok_button"));
        Host.Frames(2);
        GameMenu.Instance.ConfirmDialog();
        Host.Frames(2);

        Assert.Equal(1, ok);
        Assert.False(GameMenu.Instance.IsShowingDialog);

        // An OK dialog cancelled, a yes/no dialog confirmed, then an OK dialog cancelled.
        GameMenu.Instance.ShowOKDialog("exit", () => ok++);
        Host.Frames(2);
        GameMenu.Instance.CancelDialog();
        Host.Frames(2);
        GameMenu.Instance.ShowYesNoDialog("exit", () => yes++, () => no++);
        Host.Frames(2);
        GameMenu.Instance.ConfirmDialog();
        Host.Frames(2);
        GameMenu.Instance.ShowOKDialog("exit");
        Host.Frames(2);
        GameMenu.Instance.CancelDialog();
        Host.Frames(2);

        // Only the confirmed yes/no dialog's yes action ran; cancelling ran neither OK dialog's
        // action.
        Assert.Equal(new[] { 1, 1, 0 }, new[] { ok, yes, no });
    }

    [Fact]
    public void TheExitDialogsYesEndsTheProgram()
    {
        StartToHome();

        // The page's buttons are off under the dialog, and an OK dialog after a "no" keeps no
        // yes action.
        Assert.True(Driver.Click("exit_button"));
        Host.Frames(2);
        Assert.False(Driver.Click("play_button"));
        Assert.True(Driver.Click("no_button"));
        Host.Frames(2);
        GameMenu.Instance.ShowOKDialog("exit");
        Host.Frames(2);
        Assert.True(Driver.Click("ok_button"));
        Host.Frames(2);
        Assert.False(Host.QuitRequested);

        Assert.True(Driver.Click("exit_button"));
        Host.Frames(2);
        Assert.True(Driver.Click("yes_button"));
        Host.Frames(2);

        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void LockStopsTheEventSystemsClicksAndUnlockRestoresThem()
    {
        StartToHome();
        EventSystem eventSystem = GameMenu.Instance.GetComponent<EventSystem>();

        // Locking turns off the menu's EventSystem, so button clicks do nothing until Unlock turns
        // it back on.
        GameMenu.Instance.Lock();

        Assert.False(eventSystem.enabled);
        Assert.True(GameMenu.Instance.IsLocked);
        Assert.False(Driver.Click("play_button"));

        GameMenu.Instance.Unlock();

        Assert.True(eventSystem.enabled);
        Assert.False(GameMenu.Instance.IsLocked);
        Assert.True(Driver.Click("play_button"));
    }

    [Fact]
    public void MovingTheMouseShowsTheCursorAndAnAxisHidesIt()
    {
        StartToHome();
        GameObject cursor = GameMenu.Instance.CursorTransform.gameObject;
        Assert.False(cursor.activeSelf);

        Host.SetMousePosition(new Vector3(640, 360, 0));
        Host.Frame();

        Assert.True(cursor.activeSelf);
        // Screen pixels are scaled to a reference 1080 pixels high: on a 720-high screen, (640,
        // 360) becomes (960, 540).
        Assert.Equal(new Vector2(640, 360) * (1080f / Screen.height), GameMenu.Instance.CursorTransform.anchoredPosition);

        Host.SetAxis("Vertical", 1f);
        Host.Frame();

        Assert.False(cursor.activeSelf);
        // Axis input hides the cursor and selects the home page's saved initial selection.
        Assert.Same(GameMenu.Instance.GetPage("home").GetComponent<SelectionSaver>().InitialSelection, EventSystem.current.currentSelectedGameObject);
    }
}
