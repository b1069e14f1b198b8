using UnityEngine;

/// <summary>
/// Something whose colour ColorUpdater sets: a UI graphic, a canvas group (alpha only), and the like.
/// </summary>
public interface IColorSettable
{
    void SetColor(Color color);
}
