/*
 * Show calls CreateInstance and then opens the page; Hide closes the instance only when one
 * exists.
 */
using UnityEngine;

public abstract class SimpleMenuPage<T> : AnimatedMenuPage<T> where T : SimpleMenuPage<T> {
	protected SimpleMenuPage() {}

	public static void Show() {
		MenuPage<T>.CreateInstance();
		MenuPage<T>.Instance.Open();
	}

	public static void Hide() {
		if (MenuPage<T>.Instance == null) return;
		MenuPage<T>.Instance.Close();
	}
}
