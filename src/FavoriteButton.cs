/*
 * Toggle button whose icon is red when on and white when off. Each click replaces the state with
 * the value returned by the function passed to Initialize.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class FavoriteButton : YUIAbstractButton
{
	[SerializeField]
	private Image icon;

	private Func<bool> togglingFunc;
	private bool isToggledOn;
	public bool IsToggledOn
	{
		get
		{
			return isToggledOn;
		}
		private set
		{
			icon.color = value ? Colors.Red : Colors.White;
			isToggledOn = value;
		}
	}

	public void Initialize(bool isToggledOn, Func<bool> togglingFunc)
	{
		this.togglingFunc = togglingFunc;
		IsToggledOn = isToggledOn;
	}

	public override void OnPointerClick(PointerEventData eventData)
	{
		base.OnPointerClick(eventData);
		// Initialize must run before any click, because togglingFunc is called here.
		IsToggledOn = togglingFunc();
	}

	protected override void InitializeComponent()
	{
		base.InitializeComponent();
		doesColorHighlighting = false;
	}
}
