using System;
using System.Linq;

namespace BrimeRia.App.Base.BE
{
    /// <summary>
    /// Raised when an entity fails validation; carries the report of the failed rules.
    /// </summary>
    [Serializable]
    public class ValidationException : Exception
    {
        public ValidationReport Report { get; private set; }

        public ValidationException(ValidationReport report)
            : base(string.Join(Environment.NewLine, report.Select(r => r.ToString())))
        {
            Report = report;
        }
    }
}
