namespace VellaNia
{
    using System.Collections.Generic;

    /// <summary>Interface to allow the ink layer access to a recognition engine.</summary>
    public interface IShapeRecognitionEngine
    {
        /// <summary>Determines if the recognition engine is available.</summary>
        /// <returns>Whether the recognition engine is available.</returns>
        bool IsAvailable();

        /// <summary>Starts a recognition session in the engine.</summary>
        /// <remarks>
        /// The recognition engine must accept the following InkTools: InkRecognizer 
        /// and InkRecognitionResult.
        /// </remarks>
        /// <returns>false if an error occurrs when starting the session.</returns>
        bool StartSession();

        /// <summary>Adds strokes to the recognition session.</summary>
        /// <remarks>
        /// Recognition must be in an error free state before this is called. The recognition
        /// engine must be able to handle strokes with both the ColorRGB and ColorWidth extended
        /// properties.
        /// </remarks>
        /// <param name="strokes">The strokes that will be added.</param>
        /// <returns>false if an error occurrs when adding strokes.</returns>
        bool AddStrokes(List<InkBase> strokes);

        /// <summary>Returns the recognition result.</summary>
        /// <remarks>This is gotten before the session is Ended.</remarks>
        /// <returns>The recognition result string.</returns>
        string GetResult();

        /// <summary>Ends the recognition session in the engine.</summary>
        void EndSession();

        /// <summary>Uninitializes the recognition engine.</summary>
        void Uninitialize();
    }
}
