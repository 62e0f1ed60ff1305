namespace YoutubeExtractor
{
    /// <summary>
    /// Indicates the video and audio encoding and the container of a video format.
    /// </summary>
    public enum VideoType
    {
        /// <summary>
        /// H.263 video encoding and AMR or AAC audio encoding with the 3GP container.
        /// </summary>
        Mobile,

        /// <summary>
        /// Sorenson Spark or AAC video or audio encoding with the FLV container.
        /// </summary>
        Flash,

        /// <summary>
        /// MPEG-4 video encoding and AAC audio encoding with the MP4 container.
        /// </summary>
        Mp4,

        /// <summary>
        /// VP8 video encoding and Vorbis audio encoding with the WebM container.
        /// </summary>
        WebM,

        /// <summary>
        /// The video and audio-encoding types of a video format cannot be determined.
        /// </summary>
        Unknown
    }
}
