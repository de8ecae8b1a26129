// Stand-in helper for the console host (Xamarin.Forms stand-in): the visual children of an element, in order.
using System.Collections.Generic;

namespace Xamarin.Forms.Internals
{
    public static class ElementTree
    {
        // Layout children, or the Content of a ContentView/Frame, ContentPage or ScrollView (non-null only).
        public static IEnumerable<Element> Children(Element e)
        {
            switch (e)
            {
                case Layout<View> layout:
                    foreach (var child in layout.Children)
                        if (child != null)
                            yield return child;
                    break;
                case ContentView contentView:
                    if (contentView.Content != null)
                        yield return contentView.Content;
                    break;
                case ScrollView scrollView:
                    if (scrollView.Content != null)
                        yield return scrollView.Content;
                    break;
                case ContentPage contentPage:
                    if (contentPage.Content != null)
                        yield return contentPage.Content;
                    break;
            }
        }
    }
}
