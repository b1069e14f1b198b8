/*
 * Slides a RectTransform between its authored anchored position and a spot offset by its own width
 * or height in HideDirection. Show and Hide only set State. Update then moves t by smoothDeltaTime
 * / AnimationDuration toward 1 or 0, settles State to In or Out at the limits, and writes the
 * interpolated position every frame. The starting State decides where the element begins: In
 * leaves it in place, and any other state moves it to the hidden spot at once.
 */
using UnityEngine;

namespace Drasaren.DSPUtilities
{
    [RequireComponent(typeof(RectTransform))]
    public class DirectionAnimator : MonoBehaviour
    {
        public enum EDirection
        {
            Left,
            Right,
            Up,
            Down
        }

        public EDirection HideDirection;

        /// <summary>
        /// Seconds for a full slide; at 0.3 and 60 fps, t moves about 0.056 per frame.
        /// </summary>
        public float AnimationDuration = 0.3f;

        public State State;

        private RectTransform rectTransform;
        private Vector2 inPosition;
        private Vector2 inTangent;
        private Vector2 outPosition;
        private Vector2 outTangent;
        private float t;

        private void Awake()
        {
            rectTransform = (RectTransform)transform;

            inPosition = rectTransform.anchoredPosition;
            outPosition = CalculateOutPosition();
            // The tangent at the shown end points back toward the hidden spot, while the hidden
            // end has a zero tangent.
            inTangent = outPosition - inPosition;
            outTangent = Vector2.zero;

            // For any other starting state, t keeps its default of 0, which matches the hidden
            // position set below.
            if (State == State.In)
            {
                t = 1;
            }
            else
            {
                rectTransform.anchoredPosition = outPosition;
            }
        }

        public void Show()
        {
            // Calling Show during Disappearing reverses from the current t, so the slide turns
            // around without jumping.
            if (State == State.In) return;
            
            State = State.Appearing;
        }

        public void Hide()
        {
            if (State == State.Out) return;
            
            State = State.Disappearing;
        }

        private void Update()
        {
            switch (State)
            {
                case State.Appearing:
                    t += Time.smoothDeltaTime / AnimationDuration;
                    break;
                
                case State.Disappearing:
                    t -= Time.smoothDeltaTime / AnimationDuration;
                    break;
            }

            // Crossing a limit clamps t and settles the state, so later frames keep writing the
            // same end position.
            if (t > 1)
            {
                State = State.In;
                t = 1;
            }
            else if (t < 0)
            {
                State = State.Out;
                t = 0;
            }

            rectTransform.anchoredPosition = Interpolation.Hermite(
                outPosition, outTangent,
                inPosition, inTangent,
                t
            );
        }

        private Vector2 CalculateOutPosition()
        {
            switch (HideDirection)
            {
                case EDirection.Left:
                    // The offsets replace the coordinate rather than adding to inPosition: with
                    // width 200, hiding Left gives x = -200 whatever inPosition.x was.
                    return new Vector2(-rectTransform.rect.width, inPosition.y);
                
                case EDirection.Right:
                    return new Vector2(rectTransform.rect.width, inPosition.y);
                
                case EDirection.Up:
                    return new Vector2(inPosition.x, rectTransform.rect.height);
                
                case EDirection.Down:
                    return new Vector2(inPosition.x,-rectTransform.rect.height);
                
                default:
                    throw new System.NotImplementedException();
            }
        }
    }
}
