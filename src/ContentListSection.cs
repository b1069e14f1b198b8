/*
 * Manages a section of up to five pre-placed content rows collected from its children, filled in
 * order under a header, with a show-more row kept last. OnEnable gathers the rows, PopulateRow
 * fills the next hidden one until the cap or the rows run out, and Clear hides them all for
 * refilling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class ContentListSection : MonoBehaviour, ILoadingStateItem {

	private const int MaxObjects = 5;

	[SerializeField]
	private SongListHeader songListHeader;
	[SerializeField]
	private ShowMoreRow showMoreRow;

	private List<ContentListRow> contents;
	private int noOfObjects;

	private bool isLoadingBackingField;
	/// <summary>
	/// Every set invokes OnLoadedCallback, whether loading starts or ends.
	/// </summary>
	public bool IsLoading {
		get { return isLoadingBackingField; }
		set {
			isLoadingBackingField = value;
			if (OnLoadedCallback != null) {
				OnLoadedCallback(this);
			}
		}
	}

	public Action<ILoadingStateItem> OnLoadedCallback { get; set; }

	public string HeaderText {
		set { songListHeader.Text = value; }
	}

	public string ShowMoreText {
		set { showMoreRow.CustomLabel = value; }
	}

	public int TotalCount {
		set {
			if (value > 0) {
				showMoreRow.gameObject.SetActive(true);
				showMoreRow.NoOfRemainingRows = value;
			} else {
				showMoreRow.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Each assignment adds another listener and keeps the earlier ones.
	/// </summary>
	public Action ShowMoreCallback {
		set {
			showMoreRow.GetComponent<Button>().onClick.AddListener(() => value());
		}
	}

	public void AddRow(Transform contentTransform) {
		// The show-more row is moved last so it stays below added rows; the new row joins contents
		// only on a later OnEnable.
		contentTransform.SetParent(transform);
		showMoreRow.transform.SetAsLastSibling();
	}

	public ContentListRow PopulateRow(IContentData data) {
		// Returns null once five rows are filled or none is left, e.g. with three child rows the
		// fourth call returns null.
		if ((noOfObjects == MaxObjects) || (noOfObjects >= contents.Count)) {
			return null;
		}

		var row = contents[noOfObjects];

		row.Initialize(data);
		row.gameObject.SetActive(true);
		noOfObjects++;
		if (!songListHeader.gameObject.activeSelf) {
			songListHeader.gameObject.SetActive(true);
		}

		return row;
	}

	public void Clear() {
		noOfObjects = 0;
		songListHeader.gameObject.SetActive(false);
		foreach (var row in contents) {
			row.gameObject.SetActive(false);
		}
	}

	private void OnEnable() {
		// Contents is built here, so PopulateRow and Clear need the section enabled first.
		if (contents == null) {
			contents = new List<ContentListRow>();
		}
		for (var i = 0; i < transform.childCount; ++i) {
			var gObject = transform.GetChild(i).GetComponent<ContentListRow>();
			if (gObject != null && !contents.Contains(gObject)) {
				contents.Add(gObject);
			}
		}
	}
}
