    /*
     * Shows a song preview's play state by swapping the play and pause icons, and shows its
     * progress as the fill amount of a border image. Start shows the play icon. After that, the
     * owner sets IsPlaying and Progress, and both setters do nothing when the game object compares
     * equal to null.
     */
    using UnityEngine;
    using UnityEngine.UI;

    public class SongPreviewListenButton : MonoBehaviour
    {
        [SerializeField]
        private Image playIcon;
        [SerializeField]
        private Image pauseIcon;
        [SerializeField]
        private Image progressBorderImage;

        private bool isSongPlaying = false;

        public bool IsPlaying
        {
            get
            {
                return this.isSongPlaying;
            }

            set
            {
                if (this.gameObject != null)
                {
                    this.SetPlayState(value);
                }
            }
        }

        public float Progress
        {
            get
            {
                return this.progressBorderImage.fillAmount;
            }

            set
            {
                if (this.gameObject != null)
                {
                    // Image clamps fill amounts to the range 0 to 1, so a value of 1 draws the
                    // full border.
                    this.progressBorderImage.fillAmount = value;
                }
            }
        }

        void SetPlayState(bool isPlaying)
        {
            this.isSongPlaying = isPlaying;
            this.pauseIcon.gameObject.SetActive(isPlaying);
            this.playIcon.gameObject.SetActive(!isPlaying);
        }

        void Start()
        {
            this.SetPlayState(false);
        }
    }
