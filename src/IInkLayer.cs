namespace VellaNia
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>Public interface for the InkLayer.</summary>
    public interface IInkLayer
    {
        /// <summary>
        /// True when a listener is attached for spotlight and magnifier notices.
        /// </summary>
        bool HasSpotlightMagnifierListener();

        /// <summary>Methods to let the listener know we've done a given action.</summary>
        /// <param name="isSpotlight">
        /// Determines if this is a spotlight or magnifier event.
        /// </param>
        /// <param name="displayNum">The number of the display.</param>
        /// <param name="rcTargetScreen">Parameter to tell the window where the spotlight must be drawn (used in magnifier mode).</param>
        /// <param name="penColor">Color to be use to draw the spotlight border</param>
        void RaiseSpotlightMagnifierTriggered(bool isSpotlight, int displayNum, Rect rcTargetScreen, Color? penColor);
    }
}
