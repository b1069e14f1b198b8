/*
 * Animates a tuned mark that flies from the tuner needle background to its own position and
 * shrinks back to normal size. It then raises OnEnd with its string index and removes this
 * component. Update runs a small state machine: enlarge and draw on top through a temporary
 * Canvas, move toward the end position, shrink to scale one, raise OnEnd, then destroy the script.
 * If the object is disabled before OnEnd is raised, OnDisable jumps to the end, raises OnEnd at
 * once and removes the component.
 */
using UnityEngine;

public class TunedMarkScript : MonoBehaviour
{
    public delegate void Action<T>(T id);
    public static event Action<int> OnEnd;

    private Vector3 needlePosition;
    private Vector3 endPosition;

    private int id = -1;
    private int state = 0;

    void OnEnable()
    {
		id = int.Parse(transform.name);
		// This uses the same reversed index as StringButton, so OnEnd reaches the matching button.
		id = TuningsAndInstruments.howManyStrings - 1 - id;

        endPosition = transform.position;
		// An object with this tag must exist; otherwise FindGameObjectWithTag returns null and
		// this line throws.
		needlePosition = GameObject.FindGameObjectWithTag("TunerNeedleBackgroundObject").transform.position;

        transform.position = needlePosition;
    }

    void OnDisable()
    {
        if (state < 0 || state > 3) return;

        transform.position = endPosition;
        transform.localScale = Vector3.one;

        if (OnEnd != null) OnEnd(id);

        Destroy(this);
    }

    void Update()
    {
        switch (state)
        {
            
            case 0:
                transform.localScale = new Vector3(2, 2, 2);
                Canvas c = gameObject.AddComponent<Canvas>(); c.overrideSorting = true;
                c.sortingOrder = 7;
                state = 1;
                break;

            case 1:
                // Each frame the mark moves a fraction of the remaining distance, and it snaps to
                // the end once it is within 5 units.
                if (Vector3.Distance(transform.position, endPosition) > 5)
                {
                    transform.position = Vector3.Lerp(transform.position, endPosition, Time.deltaTime * 6f);
                }
                else
                {
                    transform.position = endPosition;
                    Destroy(gameObject.GetComponent<Canvas>());
                    state = 2;
                }

                break;

            case 2:
                if (Vector3.Distance(transform.localScale, Vector3.one) > 0.1f)
                {
                    transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 8f);
                }
                else
                {
                    transform.localScale = Vector3.one;
                    state = 3;
                }
                break;

            case 3:
                // Moving to state 4 right after raising OnEnd makes OnDisable return early, so
                // OnEnd is not raised a second time.
                if (OnEnd != null) OnEnd(id);
                state = 4;
                break;

            case 4:
                Destroy(this);
                break;

        }
    }
}
