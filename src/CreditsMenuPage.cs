/*
 * Credits page that, on wake, fills its content with one row per name from a fixed list, keeps a
 * spacer row last and sizes it from the screen's aspect ratio; opening the page reports a page
 * view.
 */
using UnityEngine;

using UnityEngine.UI;



public class CreditsMenuPage : TopMenuPage <CreditsMenuPage>

{

	/// <summary>
	/// Reference canvas width from which the canvas height for the current aspect ratio is derived.
	/// </summary>
	const int CanvasWidth = 1334;

	#region References

	public GameObject ContentRoot;

	public GameObject CreditsRowPrefab;

	public LayoutElement FinalRow;

	#endregion References



	#region Constants

	private static readonly string[] Credits = new string[] { "Aaron Brightwell", "Beatrice Calloway", "Caspar Dunmore", "Delia Fenwick", "Edgar Hollis", "Fiona Ingram", "Gideon Jarrow", "Hazel Kettering", "Ivo Lindqvist", "Jolene Marsh", "Kasper Norrell", "Lydia Oakes", "Magnus Pellow", "Nadia Quill", "Orson Radley", "Petra Selwyn", "Quentin Tarrow", "Rosalind Underhill", "Silas Vance", "Tamsin Whitlock", "Ulric Yardley", "Vera Ashgrove", "Wendell Birch", "Xenia Coleridge", "Yorick Dalby", "Zora Ellsworth", "Ansel Farrow", "Bianca Greaves", "Cyril Hartigan", "Daphne Iverson", "Emil Juniper", "Freya Kinsley", "Gustav Lowry", "Harriet Merriweather", "Igor Nettleton", "Juno Ormsby", "Konrad Penhallow", "Linnea Quarrie", "Malcolm Rushworth", "Nina Stavely", "Otto Thornbury", "Paloma Upshaw", "Rupert Vickery", "Sabine Wexley", "Tobias Ashcombe", "Ursula Brackett", "Viktor Cresswell", "Wilma Dorrance", "Xavier Elmstead", "Yvonne Fairleigh", "Zeno Galbraith", "Agnes Holloway", "Bastian Ivory" };

	#endregion Constants



	protected override void Awake()

	{

		base.Awake();



		foreach(string credit in Credits)

		{

			GameObject row = ContentRoot.InstantiateAndPrepare(CreditsRowPrefab);



			Text creditLabel = row.GetComponentInChildren <Text> ();

			creditLabel.text = credit;

		}

		// Moved after the name rows so the spacer stays last. Its height is computed in integer
		// arithmetic before the float scale: a 1334x750 screen gives 1334*750/1334 = 750, then
		// 750*1.1 - 180 = 645.
		FinalRow.transform.SetAsLastSibling();

		

		// 1.1f and 180f are values which depends on the bottom Credits object text, but works with a bigger scale

		FinalRow.minHeight = (CanvasWidth * Screen.height / Screen.width) * 1.1f - 180f ;

	}



	protected override void Open()

	{

		base.Open();



		Analytics.GUIPageViewed("Credits");

	}

}
