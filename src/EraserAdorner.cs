using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace VellaNia
{
    ///<summary>
    ///Provides visual feedback for eraser movement. 
    ///</summary>
    public class EraserAdorner : Adorner
    {
        private Point currentPoint;
        private int eraserWidth;
        private int pointID;

        /// <summary>
        /// Initializes a new instance of the <see cref="EraserAdorner"/> class.
        /// </summary>
        /// <param name="adornedElement">The adorned element.</param>
        /// <param name="id">The id.</param>
        public EraserAdorner(UIElement adornedElement, int id)
            : base(adornedElement)
        {
            // The id is only stored here; this class never reads it when rendering.
            pointID = id;
        }

        /// <summary>
        /// Gets or sets the current point.
        /// </summary>
        /// <value>The current point.</value>
        public Point CurrentPoint
        {
            get { return currentPoint; }
            set { currentPoint = value; }
        }

        /// <summary>
        /// Gets or sets the point ID.
        /// </summary>
        /// <value>The ID.</value>
        public int PointID
        {
            get { return pointID; }
            set { pointID = value; }
        }

        /// <summary>
        /// Gets or sets the width of the eraser.
        /// </summary>
        /// <value>The width of the eraser.</value>
        public int EraserWidth
        {
            get { return eraserWidth; }
            set { eraserWidth = value; }
        }

        /// <summary>
        /// Specifies whether or not an erasure has started.
        /// </summary>
        /// <value><c>true</c> if [erasing started]; otherwise, <c>false</c>.</value>
        public bool ErasingStarted { get; set; }

        /// <summary>
        /// Renders the eraser circle at the current point.
        /// </summary>
        /// <param name="drawingContext">The drawing context.</param>
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            SolidColorBrush renderBrush = new SolidColorBrush(Colors.White);
            // The fill becomes more transparent once erasing has started, so the ink under the
            // cursor stays visible.
            renderBrush.Opacity = ErasingStarted ? 0.4 : 0.85;
            Pen renderPen = new Pen(new SolidColorBrush(Colors.Black), 1.5);
            // The radius uses integer division, so an odd width rounds down; a width of 15 draws a
            // radius of 7.
            drawingContext.DrawEllipse(renderBrush, renderPen, currentPoint, eraserWidth / 2,
                                       eraserWidth / 2);
        }
    }
}
