using System;

namespace YoutubeExtractor
{
    /// <summary>
    /// Interface through which the encoded/decoded audio streams can be dumped.
    /// </summary>
    internal interface IAudioExtractor : IDisposable
    {
        /// <summary>
        /// Gets the path to the audio file.
        /// </summary>
        string VideoPath { get; }

        /// <summary>
        /// Writes the extracted video to specific destination.
        /// </summary>
        /// <param name="chunk">Extracted video part.</param>
        /// <param name="timeStamp">Contains the point in the stream when the video part is decoded.</param>
        void WriteChunk(byte[] chunk, uint timeStamp);
    }
}
