/*
 * Scroll view whose content drifts upward at a fixed rate while no pointer is held on it; a press
 * counter pauses the drift.
 */
using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;



public class AutoScrollRect:ScrollRect, IPointerDownHandler, IPointerUpHandler

{

	const float Speed = 50;

	int dragged;



	void Update()

	{

		if(dragged==0)

			content.anchoredPosition = new Vector2(content.anchoredPosition.x,content.anchoredPosition.y+Speed*Time.smoothDeltaTime);

	}



	public void OnPointerDown(PointerEventData eventData)

	{

		dragged++;

	}



	public void OnPointerUp(PointerEventData eventData)

	{

		dragged--;

	}

}
