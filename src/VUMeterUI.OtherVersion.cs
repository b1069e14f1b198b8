/*
 * A segmented level meter for the player's audio input. Each injected RMS peak is scaled by 2.5,
 * clamped to 0–1 and smoothed into Value, which marks the meter dirty. Update rebuilds the segment
 * images from the hidden prototype whenever the segment count changes, and recolours them when
 * dirty and not paused. Lit segments are green, then yellow from the warning threshold and red
 * from the alert threshold.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public class VUMeterUI : MonoBehaviour, IEvaluatorMeter
{
	const float PlayerAudioLevelScalerComparedToRMSLevel = 2.5f;
	const float ZeroThreshold = 0.0005f;

	static Color yellowColor = new Color32(0xE2, 0xC2, 0x3D, 0xFF);	

	[Range(1, 50)]
	public int numberOfSegments = 9;
	[Range(0, 50)]
	public float spacing = 6;
	public Color NormalColor = ColorPack.Green;
	public Color WarningColor = yellowColor;
	public Color AlertColor = ColorPack.Red;
	public float Multiplier = 1f;
	public float WarningThreshold = 0.6f;
	public float AlertThreshold = 0.9f;

	public Image segmentProto;
	public Color inactiveColor;

	/// <summary>
	/// Value for output level (0 to 1)
	/// </summary>
	public float Value
	{
		get {
			return meterValue;
		}
		private set {
			meterValue = value;
			needsUpdate = true;
		}
	}
	public bool Paused
	{
		get {
			return paused;
		}
		set {
			paused = value;

			if (paused && gameObject.activeInHierarchy)
			{
				// Setting the field directly clears the display without marking it dirty, so the
				// next sample after unpausing redraws it.
				meterValue = 0;
				if (segments != null)
				{
					UpdateColors();
				}
			}
		}
	}
	public float TimeSinceLastInput {
		get {
			return Time.realtimeSinceStartup - playerAudioLevel.LastTimeReallyHeardSomething; 
		}
	}

	[Inject]
	public void Initialize(PlayerAudioLevelProvider playerAudioLevel)
	{
		this.playerAudioLevel = playerAudioLevel;

		playerAudioLevel.PlayerRmsPeak
			.Subscribe(playerRMSAudio => {
				var scaledRms = Mathf.Clamp((PlayerAudioLevelScalerComparedToRMSLevel * playerRMSAudio), 0, 1);
				// The meter rises fast and falls slowly: from 0.5, rms 0.3 (scaled to 0.75) gives
				// 0.725, while rms 0.1 (scaled to 0.25) gives 0.475.
				var valueShiftCoefficient = scaledRms < Value ? 0.1f : 0.9f;
				Value = valueShiftCoefficient * scaledRms + (1 - valueShiftCoefficient) * Value;
			})
			.AddTo(this);
	}

	float meterValue;
	bool needsUpdate;
	Image[] segments;
	PlayerAudioLevelProvider playerAudioLevel;
	bool paused;

	void Awake()
	{
		// The prototype stays hidden and serves only as the template for the cloned segments.
		if (segmentProto.gameObject.activeSelf)
		{
			segmentProto.gameObject.SetActive(false);
		}
	}

	void Update()
	{
		if (segments == null)
		{
			CreateSegments();
		}
		else if (segments.Length != numberOfSegments)
		{
			DeleteSegments();
			CreateSegments();
		}

		if (needsUpdate && !paused) // Force the UI not to update when paused. Outside of this class you will need to set paused to false to "unpause"
		{
			UpdateColors();
			needsUpdate = false;
		}
	}

	void DeleteSegments()
	{
		foreach (var segment in segments)	
		{
			Destroy(segment.gameObject);
		}
	}

	void CreateSegments()
	{
		var totalSpacing = spacing * (numberOfSegments - 1);
		var parentWidth = segmentProto.transform.parent.GetComponent<RectTransform>().rect.width;
		// A parent 300 wide with 9 segments and spacing 6 gives width (300 - 48) / 9 = 28 and left
		// offsets 0, 34, 68 and so on.
		var segmentWitdh = (parentWidth - totalSpacing) / numberOfSegments;
		float offset = 0;
		segments = new Image[numberOfSegments];
		for (int i = 0; i < numberOfSegments; i++)
		{
			offset += i == 0 ? 0 : segmentWitdh + spacing;
			var segment = segmentProto.transform.parent.InstantiateAndPrepare<Image>(segmentProto, true);
			var rectTransform = segment.transform as RectTransform;
			rectTransform.SetWidth(segmentWitdh);
			rectTransform.SetLeft(offset);
			segment.color = inactiveColor;
			segments[i] = segment;
		}
	}

	void UpdateColors()
	{
		float newValue = meterValue < ZeroThreshold ? 0 : meterValue * Multiplier;
		// With 9 segments and a value of 0.6, 5.4 rounds to 5, so segments 0 to 4 light. The
		// thresholds give index 4 for warning and 7 for alert, so segments 0–3 are green and
		// segment 4 is yellow. Values under ZeroThreshold light nothing.
		int activeIndex = Mathf.RoundToInt(newValue * numberOfSegments) - 1;

		var warningThresholdSegment = Mathf.RoundToInt(WarningThreshold * numberOfSegments) - 1;
		var alertThresholdSegment = Mathf.RoundToInt(AlertThreshold * numberOfSegments) - 1;

		for (int i = 0; i < numberOfSegments; i++)
		{
			if (i <= activeIndex)
			{
				if (i < warningThresholdSegment)
				{
					segments[i].color = NormalColor;
				}
				else if (i >= warningThresholdSegment && i < alertThresholdSegment)
				{
					segments[i].color = WarningColor;
				}
				else
				{
					segments[i].color = AlertColor;
				}
			}
			else
			{
				segments[i].color = inactiveColor;
			}
		}
	}
}
