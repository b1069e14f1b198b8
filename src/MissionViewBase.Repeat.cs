/// <summary>
/// Base for mission rows. Awake creates the watched mission property, whose callback repopulates
/// with animation. Initialize stores the mission and populates without animation, and OnDestroy
/// clears it.
/// </summary>
public abstract class MissionViewBase : PagedListRow<SyllabusMission> {
	private WatchedProperty<SyllabusMission> missionProperty;

	public SyllabusMission Mission { get { return missionProperty.Value; } }

	protected virtual void Awake() {
		missionProperty = new WatchedProperty<SyllabusMission>(() => Populate(true));
	}

	protected virtual void OnDestroy() {
		missionProperty.Value = null;
	}

	public override void Initialize (SyllabusMission item) {
		missionProperty.Value = item;
		Populate(false);
	}

	protected abstract void Populate(bool animate);
}
