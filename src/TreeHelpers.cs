/*
 * Extension methods walk the WPF visual tree upward: GetVisualAncestors yields each parent in turn
 * through GetVisualParent, stopping at the first parent that is null or not a FrameworkElement.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
namespace CallingCardApp
{
    internal static class TreeHelpers
    {
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node)
        {
            var parent = node.GetVisualParent();
            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
        }

        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            return VisualTreeHelper.GetParent(node) as FrameworkElement;
        }
    }
}
