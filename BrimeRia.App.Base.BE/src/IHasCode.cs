namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Has Code contract
    /// </summary>
    public interface IHasCode
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        string Code { get; set; }
    }
}
