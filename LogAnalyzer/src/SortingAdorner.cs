/*
 * Draws a small black triangle near the right edge of a column header to show its sort direction.
 * Both shapes are parsed once and shared by every instance.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace LogAnalyzer
{
    /// <summary>
    /// Draws the sort arrow on a column header: up for ascending, down for descending.
    /// </summary>
    public class SortingAdorner : Adorner
    {
        /// <summary>
        /// Both triangles are 7 units wide and 4 tall; only the apex changes side.
        /// </summary>
        private static readonly Geometry AscGeometry = Geometry.Parse("M 0 4 L 3.5 0 L 7 4 Z");
        private static readonly Geometry DescGeometry = Geometry.Parse("M 0 0 L 3.5 4 L 7 0 Z");

        public ListSortDirection Direction { get; private set; }

        public SortingAdorner(UIElement element, ListSortDirection dir)
            : base(element)
        {
            Direction = dir;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // Headers narrower than 20 get no arrow, so it never covers the header text.
            if (AdornedElement.RenderSize.Width < 20)
                return;

            // For a 100×25 header, the arrow's corner goes to (85, 10), leaving 8 units to the
            // right of it.
            TranslateTransform transform = new TranslateTransform(
                AdornedElement.RenderSize.Width - 15,
                (AdornedElement.RenderSize.Height - 5) / 2);
            drawingContext.PushTransform(transform);

            Geometry geometry = Direction == ListSortDirection.Descending ? DescGeometry : AscGeometry;
            drawingContext.DrawGeometry(Brushes.Black, null, geometry);

            drawingContext.Pop();
        }
    }
}
