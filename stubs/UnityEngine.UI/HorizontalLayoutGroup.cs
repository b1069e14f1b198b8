// Stand-in for UnityEngine.UI.HorizontalLayoutGroup: a layout group along the x axis (values only; children are not moved).
namespace UnityEngine.UI
{
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            CalcAlongAxis(0, false);
        }

        public override void CalculateLayoutInputVertical()
        {
            CalcAlongAxis(1, false);
        }

        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }
}
