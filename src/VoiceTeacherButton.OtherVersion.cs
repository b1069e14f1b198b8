/*
 * Grid button for one teacher. It shakes its scale on start. Populate stores the teacher, writes
 * "Name (Age)" and the styles joined by dashes, requests the picture and shows the button.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class VoiceTeacherButton : MonoBehaviour
{
    [Header("Components")]
    [SerializeField]
    private Text textName;
    
    [SerializeField]
    private Text skillsText;

    [SerializeField]
    private Image image;
    
    public VoiceTeacherData VoiceTeacherData { get; private set; }

    private void Start()
    {
        transform.DOShakeScale(0.7f, 0.7f, 15, 90, true);
    }

    public void Populate(VoiceTeacherData teacherData)
    {
        VoiceTeacherData = teacherData;

        textName.text = $"{teacherData.Name} ({teacherData.Age})";
        skillsText.text = string.Join(" - ", teacherData.Styles.ToArray());

        teacherData.GetPicture((picture => {
            // The picture may arrive after the button is destroyed, so a missing image skips the
            // sprite.
            if (image == null) return;

            var sprite = Sprite.Create(picture, new Rect(0, 0, picture.width, picture.height), new Vector2(0, 0));
            image.sprite = sprite;
        }));
        
        gameObject.SetActive(true);
    }
}
