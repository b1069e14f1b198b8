// Stand-in for UnityEngine.UI.VerticalLayoutGroup: a layout group along the y axis (values only; children are not moved).
namespace UnityEngine.UI
{
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, true);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, true);
        }

        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }
}
