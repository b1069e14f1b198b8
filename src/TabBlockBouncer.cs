using UnityEngine;

/// <summary>
/// Makes a block of the 3D tab bounce when the ball hits it: the block jumps by the given factor
/// along its local y (a negative factor dips it) and eases back to where it was within
/// BounceDuration seconds.
/// </summary>
public class TabBlockBouncer : MonoBehaviour
{
    public float BounceDuration = 0.2f;

    private float bounceFactor;
    private float bounceTime = -1f;
    private float restingY;

    public void DoVerticalBounce(float factor)
    {
        // A bounce during a bounce starts from the resting height, not from the dipped one.
        if (bounceTime < 0f)
        {
            restingY = transform.localPosition.y;
        }
        bounceFactor = factor;
        bounceTime = 0f;
        SetHeight(restingY + factor);
    }

    private void Update()
    {
        if (bounceTime < 0f)
        {
            return;
        }
        bounceTime += Time.deltaTime;
        if (bounceTime >= BounceDuration)
        {
            bounceTime = -1f;
            SetHeight(restingY);
            return;
        }
        float remaining = 1f - bounceTime / BounceDuration;
        SetHeight(restingY + bounceFactor * remaining * remaining);
    }

    private void SetHeight(float y)
    {
        Vector3 position = transform.localPosition;
        position.y = y;
        transform.localPosition = position;
    }
}
