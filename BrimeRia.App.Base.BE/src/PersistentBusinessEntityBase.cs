using System;
using System.Linq;
using System.Runtime.Serialization;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// A business entity that is persisted: it carries its persistence status and validates itself.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public abstract class PersistentBusinessEntityBase<IdType> : BusinessEntityBase<IdType>, IPersistable
        where IdType : IComparable
    {
        [DataMember]
        public PersistenceStatus Status { get; set; }

        /// <summary>
        /// Derived entities add the results of their rules; the base has none of its own.
        /// </summary>
        public virtual void Evaluate(ValidationReport report)
        {
        }

        public ValidationReport Evaluate()
        {
            var report = new ValidationReport();
            Evaluate(report);
            return report;
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            Validate();
        }

        public void Validate()
        {
            var report = Evaluate();
            if (report.Any(r => r.ResultType == ValidationResultType.Error))
                throw new ValidationException(report);
        }
    }
}
