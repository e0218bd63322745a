namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Has image contract
    /// </summary>
    public interface IHasImage
    {
        /// <summary>
        /// Gets or sets the image status.
        /// </summary>
        /// <value>The image status.</value>
        PersistenceStatus ImageStatus { get; set; }

        /// <summary>
        /// Gets the image relative URL.
        /// </summary>
        /// <value>The image relative URL.</value>
        string ImageRelativeUrl { get; }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="imageArray">The image array.</param>
        void SetImage(byte[] imageArray);
    }
}
