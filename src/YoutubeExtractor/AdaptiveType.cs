namespace YoutubeExtractor
{
    /// <summary>
    /// Indicates whether the video is split into separated audio/video.
    /// </summary>
    public enum AdaptiveType
    {
        /// <summary>
        /// None is value 0, so an unset AdaptiveType means not split.
        /// </summary>
        None,

        /// <summary>
        /// Audio only stream.
        /// </summary>
        Audio,

        /// <summary>
        /// Video only stream.
        /// </summary>
        Video
    }
}
