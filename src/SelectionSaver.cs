using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Remembers which item of a menu page was selected, so the page can select it again when shown.
/// </summary>
public class SelectionSaver : MonoBehaviour
{
	public GameObject InitialSelection;

	private GameObject _savedSelection;

	/// <summary>
	/// Keeps the current selection when it lies under this page.
	/// </summary>
	public void SaveSelection()
	{
		GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;

		if (selected != null && selected.transform.IsChildOf(transform))
		{
			_savedSelection = selected;
		}
	}

	/// <summary>
	/// Selects the kept item, else the initial one.
	/// </summary>
	public void LoadSelection()
	{
		if (EventSystem.current != null)
		{
			EventSystem.current.SetSelectedGameObject(_savedSelection != null ? _savedSelection : InitialSelection);
		}
	}
}
