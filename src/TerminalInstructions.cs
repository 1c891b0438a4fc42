/*
 * Shows the "use" prompt once when the player focuses this terminal while it is at least 0.1 open,
 * and hides the prompt when focus moves away. _prevFocusedTerminal records whether this component
 * showed it.
 */
using UnityEngine;

public class TerminalInstructions : MonoBehaviour
{
    public Terminal Terminal;

    void Update()
    {
        if (Level.Instance.State == LevelState.Stopping ||
            Level.Instance.State == LevelState.Stopped)
            return;

        if (Player.Instance != null)
        {
            if (Player.Instance.FocusedTerminal == Terminal && _prevFocusedTerminal != Terminal && Terminal.Openness >= 0.1f)
            {
                HUD.Instance.ShowInstructions("use");
                _prevFocusedTerminal = Player.Instance.FocusedTerminal;
            }
            else if (Player.Instance.FocusedTerminal != Terminal && _prevFocusedTerminal == Terminal)
            {
                HUD.Instance.HideInstructions();
                _prevFocusedTerminal = null;
            }
        }
    }

    private Terminal _prevFocusedTerminal;
}
