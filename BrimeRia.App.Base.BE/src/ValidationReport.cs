using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// The validation results gathered while evaluating an entity.
    /// </summary>
    [Serializable]
    [CollectionDataContract]
    public class ValidationReport : List<ValidationResult>
    {
    }
}
