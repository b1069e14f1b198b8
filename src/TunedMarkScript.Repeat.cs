/*
 * Animates a string's tuned mark from the tuner needle to its laid-out spot, then raises OnEnd
 * with the string id. OnEnable stores the spot and jumps to the object tagged
 * TunerNeedleBackgroundObject. Update steps a state machine: enlarge and draw on top, glide to the
 * spot, shrink back to scale 1, raise OnEnd, then remove this component. If disabled during states
 * 0 to 3, OnDisable snaps to the final pose and raises OnEnd at once.
 */
using System;
using UnityEngine;

public class TunedMarkScript : MonoBehaviour
{
  public delegate void Action<T>(T event_data);
  public static event Action<int> OnEnd;

  private Vector3 needlePosition;
  private Vector3 endPosition;

  private int state = 0;

  private int id = -1;

  #region Unity events

  void OnEnable()
  {
    id = int.Parse(transform.name);
    // With howManyStrings 6, an object named "0" gets id 5.
    id = TuningsAndInstruments.howManyStrings - 1 - id; // Set right id (low e is the first string).

    endPosition = transform.position;
    needlePosition = GameObject.FindGameObjectWithTag("TunerNeedleBackgroundObject").transform.position;
    transform.position = needlePosition;
  }

  void OnDisable()
  {
    // From state 4 on, OnEnd was already raised, so it is not raised twice.
    if (state < 0 || state > 3)
    {
      return;
    }

    transform.position = endPosition;
    transform.localScale = Vector3.one;

    if (OnEnd != null)
    {
      OnEnd(id);
    }
    // Removes only this component, not the GameObject.
    Destroy(this);
  }

  void Update()
  {
    switch (state)
    {
      case 0:
        transform.localScale = new Vector3(2, 2, 2);
        Canvas canvas = gameObject.AddComponent<Canvas>();
        canvas.overrideSorting = true;
        // Order 7 draws the enlarged mark above its neighbours during the glide.
        canvas.sortingOrder = 7;
        state = 1;
        break;
      case 1:
        if (Vector3.Distance(transform.position, endPosition) > 5f)
        {
          // Moves a fixed share of the remaining distance per frame; at 60 fps that is 6/60, about
          // 10%.
          transform.position = Vector3.Lerp(transform.position, endPosition, Time.deltaTime * 6);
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
          // Same easing for scale, about 13% per frame at 60 fps.
          transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one, Time.deltaTime * 8);
        }
        else
        {
          transform.localScale = Vector3.one;
          state = 3;
        }
        break;
      case 3:
        if (OnEnd != null)
        {
          OnEnd(id);
        }
        state = 4;
        break;
      case 4:
        Destroy(this);
        break;
    }
  }

  #endregion
}
