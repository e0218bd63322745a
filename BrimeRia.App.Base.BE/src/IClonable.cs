namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Classes that need to be copied can implement this Make the 
    /// initial copy in the implementation, for example Clone() { return (MyClass)MemberwiseClone(); }
    /// the generic type of this clonable interface must match the type implementing this interface. 
    /// compiler will catch any mismatches at compile time
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IClonable<T>
    {
        /// <summary>
        /// For business entities, T is IBusinessEntityBase&lt;IdType&gt;, so the result is typed as
        /// the interface; callers must cast to the concrete type.
        /// </summary>
        T Clone();
    }
}
