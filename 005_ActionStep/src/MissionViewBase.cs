/// <summary>
/// A row bound to one DBWBAAA. Initialize repopulates without animation, while the DQbXAJA callback
/// repopulates with animation.
/// </summary>
public abstract class MissionViewBase : PagedListRow<DBWBAAA> {
    private DQbXAJA<DBWBAAA> missionProperty;

    public DBWBAAA Mission {
        get { return missionProperty.Value; }
    }

    protected virtual void Awake() {
        missionProperty = new DQbXAJA<DBWBAAA>(() => {
            Populate(true);
        });
    }

    protected virtual void OnDestroy() {
        // Clears the bound mission. Subclasses must detach from Mission before this runs.
        missionProperty.Value = null;
    }

    public override void Initialize(DBWBAAA mission) {
        missionProperty.Value = mission;
        Populate(false);
    }

    protected abstract void Populate(bool animate);
}
