/*
 * Full-screen blocker built from a prefab in Resources. Display instantiates it under a parent,
 * turns off the button's punch, highlight and click sound, fades the background in, and calls
 * onClick on the first pointer down only. Exit fades the background out and then destroys the
 * object.
 */
using System;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public sealed class YUIModal : YUIAbstractButton
{
	private static YUIModal prototype;

	[SerializeField]
	private Image background;

	private float maxOpacity;

	private Tweener fadeTweener;
	
	private static YUIModal Prototype
	{
		get
		{
			if (prototype == null)
			{
				prototype = Resources.Load<YUIModal>("YUIModal");
			}
			return prototype;
		}
	}

	public static YUIModal Display(RectTransform parent, Action onClick)
	{
		return Display(parent, onClick, Color.black, 0.6f);
	}

	public static YUIModal Display(RectTransform parent, Action onClick, Color backgroundColor, float baseAlpha)
	{
		YUIModal mYUIModal = InstantiateExtensions.InstantiateAndPrepare(parent, Prototype);
		mYUIModal.name = "[YUIModal]";
		mYUIModal.doesPunchScaling = (mYUIModal.doesColorHighlighting = (mYUIModal.doesMakeClickSound = false));
		mYUIModal.background.color = backgroundColor.WithAlpha(0f);
		mYUIModal.maxOpacity = baseAlpha;
		// The background starts transparent and fades to baseAlpha. Fade time is 0.25 ×
		// maxOpacity, so the default 0.6 takes 0.15 s.
		mYUIModal.FadeBackground(baseAlpha);
		mYUIModal.OnPointerDownAsObservable().Take(1).Subscribe(delegate
		{
			onClick();
		}).AddTo(mYUIModal);
		return mYUIModal;
	}

	public void Parent(RectTransform newParent)
	{
		// Places newParent under this modal, not the other way round.
		newParent.SetParent(base.RectTransform);
	}

	public void Exit()
	{
		FadeBackground(0f, delegate
		{
			UnityEngine.Object.Destroy(base.gameObject);
		});
	}

	private void FadeBackground(float endAlpha, Action onComplete = null)
	{
		if (fadeTweener != null)
		{
			// A running fade is killed so that only the newest one runs; an Exit during the
			// fade-in still ends in destroy.
			fadeTweener.Kill();
		}
		fadeTweener = background.DOFade(endAlpha, 0.25f * maxOpacity).OnComplete(delegate
		{
			if (onComplete != null)
			{
				onComplete();
			}
		});
	}
}
