/*
 * Shows one quiz question and picks its layout from the question's link and first answer: plain
 * text, text over image answers, a linked image sized to fit, or a linked audio clip played after
 * a short delay. Quiz events drive the flow: ChangeAnimation stores the next question and starts
 * the "Change" clip, and the chord-change event then calls Present with that stored question. The
 * description events slide the question label up or away through Update, which runs while the
 * animate flag is set.
 */
using System;
using System.Collections;
using UnityEngine;
using UniRx;

public class MiniGame_Quiz : MonoBehaviour {

    public GameObject textQuestionGO;
    public GameObject textQuestionWithImagesGO;
    public GameObject imageQuestionGO;
    public GameObject audioQuestionGO;
    public UILabel textQuestion;
    public UITexture imageQuestion;
    public NativeAudioClip audioQuestion;
    public Animation speakerAnimation;
    public Animation diagramAnimation;

    private MiniGameMain miniGameMain;
    
    /// <summary>
    /// Image bounds, read once in Awake from the widget's designed size. Present later resizes the
    /// same widget, so reading them afterwards would give the previous image's size.
    /// </summary>
    private int maxWidth;
    private int maxHeight;

    private MiniGame.QuizQuestion currentQuiz;

    private bool animate;

    /// <summary>
    /// Index 0 is used for plain text questions, 1 when the answers are images, and 2 when the
    /// question carries an image or audio link.
    /// </summary>
    private Vector3[] titlePosition = new Vector3[]
    {
        new Vector3(0, 170, 0),
        new Vector3(0, 430, 0),
        new Vector3(0, 590, 0),
    }; // position of text in different cases

    private Vector3 endingPosition = new Vector3(0, 400, 0); // position of text when song name is shown

    /// <summary>
    /// Where the label sat when the description was shown; the hide slide puts the label back here
    /// once it has moved off.
    /// </summary>
    private Vector3 beginingPosition;
    private Vector3 targetPosition;
    /// <summary>
    /// Lerp factor for Update's slide. It is reset to 0 when a slide starts and grows by 0.03 each
    /// frame it moves.
    /// </summary>
    private float step;

    private void Awake()
    {
        // This must run before the first Present, because Present overwrites imageQuestion.width
        // and height.
        maxWidth = imageQuestion.width;
        maxHeight = imageQuestion.height; // set maximum sizes for images in quiz

        textQuestionWithImagesGO.SetActive(false);
        imageQuestionGO.SetActive(false);
        audioQuestionGO.SetActive(false);

        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;

        // events for description show and hide
        MiniGameDescription.OnDescriptionShow += ShowDescriptionText;
        MiniGameDescription.OnDescriptionHide += HideDescriptionText;

        // events for animation start
        MiniGame8_QuestionQuiz.OnChangeDiagram += ChangeAnimation;
        MiniGame8_QuestionQuiz.OnCorrectAnswer += CorrectAnimation;
        MiniGame8_QuestionQuiz.OnWrongAnswer += WrongAnimation;
        // events for animation based on time frame
        MiniGameAnimationCaller.OnChangeChord += ChangeChord;
    }

    private void OnDestroy()
    {
        // Each Awake subscription is removed here; otherwise the static events would keep calling
        // into this destroyed component.
        MiniGameDescription.OnDescriptionShow -= ShowDescriptionText;
        MiniGameDescription.OnDescriptionHide -= HideDescriptionText;

        MiniGame8_QuestionQuiz.OnChangeDiagram -= ChangeAnimation;
        MiniGame8_QuestionQuiz.OnCorrectAnswer -= CorrectAnimation;
        MiniGame8_QuestionQuiz.OnWrongAnswer -= WrongAnimation;

        MiniGameAnimationCaller.OnChangeChord -= ChangeChord;

        Disposable.SafeDispose(ref audioQuestion);
    }
    
    // Update is called once per frame
    void Update ()
    {
        if (animate)
        {
            // Each frame moves the label a growing fraction of the remaining distance: 0 on the
            // first frame, then 0.03, 0.06 and so on. Vector3.Lerp clamps the factor at 1, so
            // after about 34 frames the label lands on the target and the slide stops.
            if (Vector3.Distance(textQuestion.transform.localPosition, targetPosition) > 1f)
            {
                textQuestion.transform.localPosition = Vector3.Lerp(textQuestion.transform.localPosition, targetPosition, step);
                step += 0.03f;
            }
            else
            {
                animate = false;
                textQuestion.transform.localPosition = targetPosition;

                // disabling after text if hidden
                if (targetPosition.y == 1000)
                {
                    textQuestion.gameObject.SetActive(false);
                    textQuestion.transform.localPosition = beginingPosition;
                    textQuestionWithImagesGO.SetActive(false);
                    imageQuestionGO.SetActive(false);
                    audioQuestionGO.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Tests are checked in order: an image extension in questionLink, then an audio extension,
    /// then an image extension in answers[0], then plain text. Contains matches the extension
    /// anywhere in the string, and answers must have at least one entry whenever no media link
    /// matches.
    /// </summary>
    public void Present(MiniGame.QuizQuestion current)
	{
        textQuestion.gameObject.SetActive(true);
        imageQuestionGO.transform.parent.gameObject.SetActive(true);

        // is the question is link question?
        if (!String.IsNullOrEmpty(current.questionLink))
        {
            // is the link image?
            if (current.questionLink.Contains(".jpg") || current.questionLink.Contains(".jpeg") || current.questionLink.Contains(".png"))
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(true);
                audioQuestionGO.SetActive(false);

                // set text layout for image
                textQuestion.text = current.questionText;
                textQuestion.transform.localPosition = titlePosition[2];

                // set wrapper position where image should be
                imageQuestionGO.transform.parent.localPosition = new Vector3(0, 0, 0);

                // load image
                Texture texture = miniGameMain.listOfTexturesForQuiz[current.questionLink];

                // Fit inside the bounds while keeping the image's aspect ratio. With 400×300
                // bounds (about 1.33), an 800×400 texture (ratio 2) takes the else branch and
                // becomes 400×200. A 300×600 texture (ratio 0.5) becomes 150×300.
                float ratioComparator = maxWidth / (float)maxHeight;
                float ratio = texture.width / (float)texture.height;
                if (ratioComparator >= ratio)
                {
                        imageQuestion.width = (int) (maxHeight * ratio);
                        imageQuestion.height = maxHeight;
                }
                else
                {
                    imageQuestion.height = (int) (texture.height * (maxWidth / (float) texture.width));
                    imageQuestion.width = maxWidth;
                }

                imageQuestion.mainTexture = texture;
		    }
            // if the link sound?
            else if (current.questionLink.Contains(".mp3") || current.questionLink.Contains(".ogg") || current.questionLink.Contains(".wav"))
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(true);

                // set text layout for audio
                textQuestion.text = current.questionText;
                textQuestion.transform.localPosition = titlePosition[2];

                // set wrapper position where audio should be
                audioQuestionGO.transform.parent.localPosition = new Vector3(0, 0, 0);

                // get audio clip
                miniGameMain.listOfAudiosForQuiz.TryGetValue(current.questionLink, out audioQuestion);
                // PlaySound waits one second before playing.
                StartCoroutine(PlaySound());
            }
            // is the question answer with images
            else if (current.answers[0].Contains(".jpg") || current.answers[0].Contains(".jpeg") || current.answers[0].Contains(".png"))
            {
                textQuestionWithImagesGO.SetActive(true);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(false);

                textQuestion.text = current.questionText;
                textQuestion.transform.localPosition = titlePosition[1];
            }
            // else it is simple question
            else
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(false);

                textQuestion.text = current.questionText;
                textQuestion.transform.localPosition = titlePosition[0];
            }
        }
        // if there is no question link
        else
        {
            // is the question answer with images
            if (current.answers[0].Contains(".jpg") || current.answers[0].Contains(".jpeg") || current.answers[0].Contains(".png"))
            {
                textQuestionWithImagesGO.SetActive(true);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(false);

                textQuestion.text = current.questionText;
                textQuestion.transform.localPosition = titlePosition[1];
            }
            // else it is simple question
            else
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(false);

                textQuestion.text = current.questionText;
                textQuestion.transform.localPosition = titlePosition[0];
            }
        }
    }

    /// <summary>
    /// Also used for replays. The speaker animation runs even when no clip was found.
    /// </summary>
    public void PlaySoundAgain()
    {
        speakerAnimation.Play();
        if (audioQuestion != null)
        {
            audioQuestion.Play(1f, false, false);
        }
    }

    IEnumerator PlaySound()
    {
        yield return new WaitForSeconds(1f);
        PlaySoundAgain();
    }

    #region Animations
    public void CorrectAnimation()
    {
    }

    public void WrongAnimation()
    {
        StartCoroutine(AnimationChecker("Shake"));
    }

    /// <summary>
    /// The question is stored here and shown later by ChangeChord.
    /// </summary>
    public void ChangeAnimation(MiniGame.QuizQuestion next)
    {
        currentQuiz = next;
        StartCoroutine(AnimationChecker("Change"));
    }

    /// <summary>
    /// Any running clip is stopped, and the new one starts two end-of-frame waits later, so it
    /// begins after the stop has taken effect.
    /// </summary>
    private IEnumerator AnimationChecker(string animationName)
    {
        if (diagramAnimation.isPlaying)
        {
            diagramAnimation.Stop();
        }
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        diagramAnimation.Play(animationName);
    }

    /// <summary>
    /// The old texture is cleared before re-presenting, so a question without an image link doesn't
    /// keep showing the previous image.
    /// </summary>
    private void ChangeChord()
    {
        imageQuestion.mainTexture = null;
        Present(currentQuiz);
    }
    #endregion

    #region ShowText
    /// <summary>
    /// Plays the diagram's hide clip and records the label's current spot. The label then slides to
    /// endingPosition.
    /// </summary>
    private void ShowDescriptionText()
    {
        diagramAnimation.Play("HideQuestion_Description"); // move down description

        step = 0;
        beginingPosition = textQuestion.transform.localPosition;
        targetPosition = endingPosition;
        animate = true;
    }

    /// <summary>
    /// Slides the label to the y = 1000 sentinel, which makes Update hide everything when it
    /// arrives.
    /// </summary>
    private void HideDescriptionText()
    {
        diagramAnimation.Play("ShowQuestion_Description"); // move up description

        step = 0;
        targetPosition = new Vector3(0, 1000, 0);
        animate = true;
    }

    #endregion
}
