/*
 * Binds the generic snapping scroll view to news models shown as NewsItemView rows.
 */
using UnityEngine;

public class NewsSnappingScrollView : SnappingScrollView<NewsModel, NewsItemView>
{
}
