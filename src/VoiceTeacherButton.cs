/*
 * Shows a teacher's name, age, styles and picture on a button that shake-scales when it starts.
 * Populate stores the teacher so that click handlers can read it back through VoiceTeacherData.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VoiceTeacherButton : MonoBehaviour
{
    [Header("Components")] 
    [SerializeField] private Text textName;
    [SerializeField] private Text skillsText;
    [SerializeField] private Image image;

    public VoiceTeacher VoiceTeacherData
    {
        get;
        private set;
    }

    
    void Start()
    {
        transform.DOShakeScale(0.7f, 0.7f, 15, 90, true);
    }

    public void Populate(VoiceTeacher teacher)
    {
        VoiceTeacherData = teacher;
        textName.text = $"{teacher.Name} ({teacher.Age})";
        skillsText.text = string.Join(" - ", teacher.Styles.ToArray());
        
        teacher.GetPicture((texture) =>
        {
            // The picture arrives through a callback, and Unity's null test is also true once the
            // image has been destroyed.
            if (image == null)
                return;

            // The sprite covers the whole texture, with its pivot at the bottom-left corner.
            Sprite sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.0f, 0.0f));
            
            image.sprite = sprite;
        });
        
        gameObject.SetActive(true);
    }


}
