/// <summary>
/// A row bound to one Mission. Initialize repopulates without animation, while the ObservableReference callback
/// repopulates with animation.
/// </summary>
public abstract class MissionViewBase : PagedListRow<Mission> {
    private ObservableReference<Mission> missionProperty;

    public Mission Mission {
        get { return missionProperty.Value; }
    }

    protected virtual void Awake() {
        missionProperty = new ObservableReference<Mission>(() => {
            Populate(true);
        });
    }

    protected virtual void OnDestroy() {
        // Clears the bound mission. Subclasses must detach from Mission before this runs.
        missionProperty.Value = null;
    }

    public override void Initialize(Mission mission) {
        missionProperty.Value = mission;
        Populate(false);
    }

    protected abstract void Populate(bool animate);
}
