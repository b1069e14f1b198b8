/*
 * Shows one quiz question and slides its title label in and out. Present picks a layout by
 * checking questionLink for image or audio extensions, then checking the first answer for image
 * extensions. It turns on one matching panel and places the title at one of three heights. Awake
 * records the image widget's size as the box that images are fitted into, then hooks static events
 * from the description, quiz and animation-caller classes; OnDestroy unhooks them. The description
 * show and hide handlers set a target and a flag that Update uses each frame to move the label,
 * and ChangeAnimation stores the quiz that ChangeChord later presents again.
 */
using System.Collections;
using System.Collections.Generic;
using ModulesDefinitions;
using MusicBricks.Foundation;
using UnityEngine;

/// <summary>
/// A single Question Quiz stage.
/// </summary>
public class MiniGame_Quiz : MonoBehaviour
{
    /// <summary>
    /// Holds the text question object.
    /// </summary>
    public GameObject textQuestionGO = null;

    public GameObject textQuestionWithImagesGO = null;

    public GameObject imageQuestionGO = null;

    public GameObject audioQuestionGO = null;

    /// <summary>
    /// Holds the question text UILabel.
    /// </summary>
    public UILabel textQuestion = null;

    /// <summary>
    /// Holds the question image UITexture.
    /// </summary>
    public UITexture imageQuestion = null;

    /// <summary>
    /// Holds the question audio clip.
    /// </summary>
    public NativeAudioClip audioQuestion = null;

    // Animations
    public Animation speakerAnimation = null;

    public Animation diagramAnimation = null;

    private MiniGameMain miniGameMain = null;

    /// <summary>
    /// Design size of imageQuestion, captured in Awake before Present resizes it; every image is
    /// fitted inside this box.
    /// </summary>
    private int maxWidth = 0;
    private int maxHeight = 0;

    /// <summary>
    /// Title heights indexed by layout: 0 for plain text, 1 for text with image answers, 2 for
    /// image or audio questions.
    /// </summary>
    Vector3[] titlePosition = new Vector3[]
    {
        new Vector3(0, 170, 0),
        new Vector3(0, 430, 0),
        new Vector3(0, 590, 0),
    };

    /// <summary>
    /// Where the title slides to when the description is shown.
    /// </summary>
    Vector3 endingPosition = new Vector3(0, 400, 0);

    // Current animation variables
    private MiniGame.QuestionData currentQuiz = null;

    /// <summary>
    /// Label position saved when the description opens; it is put back after the hide slide ends,
    /// so the next question starts from where the title was.
    /// </summary>
    Vector3 beginingPosition;
    Vector3 targetPosition;
    /// <summary>
    /// Lerp fraction, reset to 0 by each show or hide and raised by 0.03 per frame. Since
    /// Vector3.Lerp clamps it to 1, the label reaches its target at about frame 34 at the latest.
    /// </summary>
    float step;
    bool animate;

    private void Awake()
    {
        // Must be read before any Present call, which overwrites width and height.
        maxWidth = imageQuestion.width;
        maxHeight = imageQuestion.height;
        
        textQuestionWithImagesGO.SetActive(false);
        imageQuestionGO.SetActive(false);
        audioQuestionGO.SetActive(false);

        // Static events hold this instance until OnDestroy removes the same handlers, so any
        // handler added here needs a matching removal there.
        miniGameMain = SingletonBehaviour<MiniGameMain>.Instance;
        MiniGameDescription.OnDescriptionShow  += ShowDescriptionText;
        MiniGameDescription.OnDescriptionHide  += HideDescriptionText;
        MiniGame8_QuestionQuiz.OnChangeDiagram += ChangeAnimation;
        MiniGame8_QuestionQuiz.OnCorrectAnswer += CorrectAnimation;
        MiniGame8_QuestionQuiz.OnWrongAnswer   += WrongAnimation;
        MiniGameAnimationCaller.OnChangeChord  += ChangeChord;
    }

    private void OnDestroy()
    {
        MiniGameDescription.OnDescriptionShow  -= ShowDescriptionText;
        MiniGameDescription.OnDescriptionHide  -= HideDescriptionText;
        MiniGame8_QuestionQuiz.OnChangeDiagram -= ChangeAnimation;
        MiniGame8_QuestionQuiz.OnCorrectAnswer -= CorrectAnimation;
        MiniGame8_QuestionQuiz.OnWrongAnswer   -= WrongAnimation;
        MiniGameAnimationCaller.OnChangeChord  -= ChangeChord;

        Disposable.SafeDispose(ref audioQuestion);
    }

    private void Update()
    {
        if (animate)
        {
            // Within one unit the slide stops and snaps exactly to the target, ending the slow
            // approach of the Lerp.
            if (Vector3.Distance(textQuestion.transform.localPosition, targetPosition) > 1f)
            {
                textQuestion.transform.localPosition = Vector3.Lerp(textQuestion.transform.localPosition, targetPosition, step);
                step += 0.03f;
            }
            else
            {
                animate = false;
                textQuestion.transform.localPosition = targetPosition;

                // Only HideDescriptionText targets y 1000, so this branch finishes a hide: it
                // hides the label, restores its saved position and turns off all three panels.
                if (targetPosition.y == 1000f)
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
    /// Presents the quiz data on screen.
    /// </summary>
    /// <param name="quiz">The Question Quiz data.</param>
    public void Present(MiniGame.QuestionData quiz)
    {
        textQuestion.gameObject.SetActive(true);
        // Turns on the shared parent of the image panel so the child panels that are activated
        // below can appear.
        imageQuestionGO.transform.parent.gameObject.SetActive(true);

        if (!string.IsNullOrEmpty(quiz.questionLink))
        {
            // Image question
            if (quiz.questionLink.Contains(".jpg") || quiz.questionLink.Contains(".jpeg") || quiz.questionLink.Contains(".png"))
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(true);
                audioQuestionGO.SetActive(false);

                textQuestion.text = quiz.questionText;
                textQuestion.transform.localPosition = titlePosition[2];
                imageQuestionGO.transform.parent.localPosition = Vector3.zero;

                Texture image = null;
                // Linear search of the texture collection for the entry whose key equals the link;
                // image stays null if none matches.
                foreach (KeyValuePair<string, Texture> imageTexture in miniGameMain.listOfTexturesForQuiz)
                {
                    if (imageTexture.Key == quiz.questionLink)
                    {
                        image = imageTexture.Value;
                        break;
                    }
                }
                
                // Resize and keep image ratio
                float widthRatio = maxWidth / (maxHeight * 1f);
                float imageRatio = image.width / (image.height * 1f);
                if (widthRatio >= imageRatio)
                {
                    imageQuestion.width = (int)(maxHeight * imageRatio);
                    imageQuestion.height = maxHeight;
                }
                else
                {
                    imageQuestion.height = (int)(image.height * (maxWidth / (image.width * 1f)));
                    imageQuestion.width = maxWidth;
                }
                imageQuestion.mainTexture = image;
            }
            // Audio question
            else if (quiz.questionLink.Contains(".mp3") || quiz.questionLink.Contains(".ogg") || quiz.questionLink.Contains(".wav"))
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(true);

                textQuestion.text = quiz.questionText;
                textQuestion.transform.localPosition = titlePosition[2];
                audioQuestionGO.transform.parent.localPosition = Vector3.zero;

                // If the link is not found, TryGetValue sets audioQuestion to null, and
                // PlaySoundAgain skips playback in that case.
                miniGameMain.listOfAudiosForQuiz.TryGetValue(quiz.questionLink, out audioQuestion);
                // Plays the clip once, one second after the question appears; the speaker button
                // can replay it through PlaySoundAgain.
                StartCoroutine(PlaySound());
            }
            // Text question with image answers
            else if (quiz.answers[0].Contains(".jpg") || quiz.answers[0].Contains(".jpeg") || quiz.answers[0].Contains(".png"))
            {
                textQuestionWithImagesGO.SetActive(true);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(false);

                textQuestion.text = quiz.questionText;
                textQuestion.transform.localPosition = titlePosition[1];
            }
            else
            {
                textQuestionWithImagesGO.SetActive(false);
                imageQuestionGO.SetActive(false);
                audioQuestionGO.SetActive(false);
            
                textQuestion.text = quiz.questionText;
                textQuestion.transform.localPosition = titlePosition[0];
            }
        }
        // Text question with image answers
        else if (quiz.answers[0].Contains(".jpg") || quiz.answers[0].Contains(".jpeg") || quiz.answers[0].Contains(".png"))
        {
            textQuestionWithImagesGO.SetActive(true);
            imageQuestionGO.SetActive(false);
            audioQuestionGO.SetActive(false);

            textQuestion.text = quiz.questionText;
            textQuestion.transform.localPosition = titlePosition[1];
        }
        else
        {
            textQuestionWithImagesGO.SetActive(false);
            imageQuestionGO.SetActive(false);
            audioQuestionGO.SetActive(false);
            
            textQuestion.text = quiz.questionText;
            textQuestion.transform.localPosition = titlePosition[0];
        }
    }

    public void PlaySoundAgain()
    {
        // The speaker animation plays even when no clip was found.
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

    private void HandleOnTextureDownloaded(Texture image)
    {
        imageQuestion.mainTexture = image;
    }

    public void CorrectAnimation()
    {
    }

    public void WrongAnimation()
    {
        StartCoroutine(AnimationChecker("Shake"));
    }

    public void ChangeAnimation(MiniGame.QuestionData quiz)
    {
        currentQuiz = quiz;
        StartCoroutine(AnimationChecker("Change"));
    }

    /// <summary>
    /// Stops any running diagram clip and waits two frame ends before playing the named one. Wrong
    /// answers pass "Shake" and diagram changes pass "Change".
    /// </summary>
    IEnumerator AnimationChecker(string animation)
    {
        if (diagramAnimation.isPlaying)
        { 
            diagramAnimation.Stop();
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        diagramAnimation.Play(animation);
    }

    private void ChangeChord()
    {
        // Clears the old texture so the previous image is not shown while Present runs again.
        imageQuestion.mainTexture = null;
        // Uses the quiz saved by the last ChangeAnimation, so that event must fire before a chord
        // change.
        Present(currentQuiz);
    }

    private void ShowDescriptionText()
    {
        diagramAnimation.Play("HideQuestion_Description");
        step = 0f;
        // Saved here and restored by Update once the hide slide reaches y 1000.
        beginingPosition = textQuestion.transform.localPosition;
        targetPosition = endingPosition;
        animate = true;
    }

    private void HideDescriptionText()
    {
        diagramAnimation.Play("ShowQuestion_Description");
        step = 0;
        // y 1000 marks a hide for Update, which then hides the label and resets it.
        targetPosition = new Vector3(0, 1000, 0);
        animate = true;
    }
}
