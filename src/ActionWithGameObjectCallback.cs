using UnityEngine;

/// <summary>
/// Tells the song editor that an action was chosen, and on which object (the popup or bar that asked).
/// </summary>
public delegate void ActionWithGameObjectCallback(EditorAction action, GameObject target);
