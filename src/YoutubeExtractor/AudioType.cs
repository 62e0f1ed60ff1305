namespace YoutubeExtractor
{
    /// <summary>
    /// Indicates the audio encoding of an audio-only video format.
    /// </summary>
    public enum AudioType
    {
        /// <summary>
        /// The audio is encoded with Advanced Audio Codec.
        /// </summary>
        Aac,

        /// <summary>
        /// The audio is encoded with MPEG-1 Audio Layer III.
        /// </summary>
        Mp3,

        /// <summary>
        /// The audio is encoded with Vorbis encoder by Xiph.org.
        /// </summary>
        Vorbis,

        /// <summary>
        /// The audio-encoding type is not known.
        /// </summary>
        Unknown
    }
}
