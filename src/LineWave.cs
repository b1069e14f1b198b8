/*
 * Draws an animated sine wave in local space on the attached LineRenderer. Awake precomputes the
 * step sizes. SetUpdater registers ExecuteUpdate with an external updater, and OnDestroy removes
 * it, so the wave stays still until SetUpdater is called. Each update rewrites every vertex.
 */
using UnityEngine;



[RequireComponent(typeof(LineRenderer))]
public class LineWave : MonoBehaviour {
    private const float TwoPi = Mathf.PI *2;

    public float traceWidth = 0.3f;
	public int size = 300;
	public float lengh = 10f;
	public float amp;
	public float freq = 2.5f;

	public bool centered = true;
	public bool centCrest = true;
	public float walkAuto;

	private IUpdater updater;

	float walkShift;
	LineRenderer lrComp;

	float _centeredAngleChange;
	float _xAdd;
	float _angleAdd;
	float _walkShiftChangePerSeconds;

	void Awake(){
		lrComp = GetComponent<LineRenderer> ();
		lrComp.useWorldSpace = false;

		if (size <= 2){
			size = 2;
		}
		lrComp.SetVertexCount (size);
		lrComp.SetWidth (traceWidth, traceWidth);

		_centeredAngleChange = 0;
		if(centered){
			_centeredAngleChange -= freq * Mathf.PI;
			if (centCrest)
				_centeredAngleChange -= Mathf.PI / 2;
		} else {
			centCrest = false;
		}

		// With lengh 10, size 300 and freq 2.5, x advances by 0.033 and the angle by about 0.052
		// per vertex, spanning 2.5 cycles.
		_xAdd = lengh / size;
		_angleAdd = TwoPi / size * freq;

		_walkShiftChangePerSeconds = walkAuto / size;
	}

    public void SetUpdater(IUpdater newUpdater)
    {
        this.updater = newUpdater;
        this.updater.AddUpdateCallback(ExecuteUpdate);
    }

    void OnDestroy()
    {
        if (this.updater != null)
        {
            this.updater.RemoveUpdateCallback(ExecuteUpdate);
        }
    }

    void ExecuteUpdate(float deltaTime)
    {
        float shiftStep = this._walkShiftChangePerSeconds * deltaTime;
        float x = -0.5f * this.lengh;
        float angle = this._centeredAngleChange;
        for (int i = 0; i < this.size; i++)
        {
            angle += this._angleAdd;
            // The shift advances once per vertex, so each frame it grows by walkAuto × deltaTime.
            // It is pulled back by 2π once it passes π.
            this.walkShift += shiftStep;
            float y = Mathf.Sin(angle + this.walkShift);
            this.lrComp.SetPosition(i, new Vector3(x, y * this.amp, 0f));
            x += this._xAdd;
        }
        if (this.walkShift > Mathf.PI)
        {
            this.walkShift -= TwoPi;
        }
    }
}
