using System;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Persist a modified, created, or deleted Object to the database.
    /// </summary>
    /// <remarks>
    /// This is used as a contract to support the methods that implement the Data Access Layer interface that 
    /// persist the state of objects from NewObject, Modified, or Deleted.
    /// It is also expected to persist during a Check-Out, Check-In, and Tag-Revision.
    /// </remarks>
    public interface IPersistable
    {
        /// <summary>
        /// Persistence Status required to under stand what to persist.
        /// </summary>
        PersistenceStatus Status { get; set; }

        /// <summary>
        /// DataContractSerializer does not call the non-parameter constructor so internal objects do not get initialized.
        /// This method get's called after construction by the DataContractSerializer to validate after construction. 
        /// Unfortunately the parameter less constructor must still be made public because the DataContractSerializer cannot
        /// handle non-public constructor (ie it is a bug in Microsoft's implementation of the DataContractSerializer).
        /// </summary>
        void Validate();

        /// <summary>
        /// Evaluates the specified object, adding any validation errors to the ValidationReport
        /// </summary>
        /// <param name="report">Report for accumulating validation errors</param>
        void Evaluate(ValidationReport report);

        /// <summary>
        /// Evaluates the specified object, and returns a ValidationReport object.
        /// </summary>
        /// <returns></returns>
        ValidationReport Evaluate();
    }
}
