/*
 * Draws the onset marker of a voice note. Awake builds three presets, each a rotation, position,
 * scale and sprite. SetOnset picks one and applies it to the RectTransform and SpriteRenderer, or
 * hides the whole GameObject when the onset is null.
 */
using MusicScore;
using UnityEngine;

public class VoiceNoteOnset : MonoBehaviour
{
        public SpriteRenderer SpriteRenderer;
        private RectTransform rectTransform;
        private OnsetVisualizationParameters glottal;
        private OnsetVisualizationParameters asperate;
        private OnsetVisualizationParameters smooth;

        [SerializeField] private Sprite line;
        [SerializeField] private Sprite triangle;

        /// <summary>
        /// Presets are value copies, so changing a copy never alters the stored preset.
        /// </summary>
        private struct OnsetVisualizationParameters
        {
                public Quaternion Rotation;
                public Sprite Sprite;
                public Vector2 Scale;
                public Vector2 Position;

                public OnsetVisualizationParameters(float rotation, Vector2 position, Vector2 scale, Sprite sprite)
                {
                        // The rotation is given in degrees around the z axis only.
                        Rotation = Quaternion.Euler(0,0,rotation);
                        Position = position;
                        Scale = scale;
                        Sprite = sprite;
                }
        }

        private void Awake()
        {
                rectTransform = GetComponent<RectTransform>();
                // Glottal preset: the triangle is turned 90 degrees, scaled 3 by 2 and placed at
                // (0.37, -0.5). Asperate uses the same triangle turned the other way and stretched
                // taller.
                this.glottal = new OnsetVisualizationParameters(90, new Vector2(0.37f, -.5f), new Vector2(3, 2), triangle);
                this.asperate = new OnsetVisualizationParameters(-90, new Vector2(-.5f, -.5f), new Vector2(1.5f, 5), triangle);
                // Smooth uses the line sprite with a wide 15 by 4 scale.
                this.smooth = new OnsetVisualizationParameters(0, new Vector2(0.34f, -.5f), new Vector2(15, 4), line);
        }

        public void SetOnset(OnsetNotationType? onsetNotationType)
        {
                if (onsetNotationType == null)
                {
                        EnableOnset(false);
                        return;
                }
                switch (onsetNotationType.Value)
                {
                        case OnsetNotationType.Glottal:
                                AssignOnset(glottal);
                                break;
                        case OnsetNotationType.Asperate:
                                AssignOnset(asperate);
                                break;
                        case OnsetNotationType.Smooth:
                                AssignOnset(smooth);
                                break;
                        // Unlisted enum values change nothing, so the previous look and active
                        // state remain.
                        default:
                                break;
                }
        }

        private void AssignOnset(OnsetVisualizationParameters parameters)
        {
                // Activating first makes a previously hidden marker visible before its transform
                // and sprite are set.
                EnableOnset(true);

                rectTransform.localScale = parameters.Scale;
                rectTransform.localRotation = parameters.Rotation;
                rectTransform.localPosition = parameters.Position;
                SpriteRenderer.sprite = parameters.Sprite;
        }

        private void EnableOnset(bool activate)
        {
                gameObject.SetActive(activate);
        }
}
