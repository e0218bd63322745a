namespace BrimeRia.Infra.ExceptionHandling.Entities
{
    using BrimeRia.App.Base.BE;
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Serializable fault entity, which is returned to web clients using HTTP with SOAP protocol when an application exception is thrown on WCF service side.
    /// </summary>
    [Serializable]
    [DataContract(IsReference = true)]
    public class FaultNtt
    {
        #region Public Members

        /// <summary>
        /// Fault descriptor id.
        /// </summary>
        [DataMember]
        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Internal error code. It can be used to distinguish between various exception types using string comparison
        /// </summary>
        [DataMember]
        public string ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Original exception message.
        /// </summary>
        [DataMember]
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// Detailed description of the error. Sometimes exception message can be localized so the client can't parse exception type by comparing text of the exception message. When language localization is expected, this member can be used to do so, because is it not localized.
        /// </summary>
        [DataMember]
        public string ErrorDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Related object id is supplied when the exception has an id. It can work with any exception as sometimes some exceptions use this member to store Guid in it.
        /// </summary>
        [DataMember]
        public Guid ObjectId
        {
            get;
            set;
        }

        /// <summary>
        /// Exception type full name is stored in this member.
        /// </summary>
        [DataMember]
        public string Type
        {
            get;
            set;
        }

        /// <summary>
        /// Timestamp of the exception.
        /// </summary>
        [DataMember]
        public DateTime Timestamp
        {
            get;
            set;
        }

        /// <summary>
        /// Help link to the exception if defined when the exception was thrown on the service side.
        /// </summary>
        [DataMember]
        public string HelpLink
        {
            get;
            set;
        }

        /// <summary>
        /// Source of the exception is stored in this member.
        /// </summary>
        [DataMember]
        public string Source
        {
            get;
            set;
        }

        /// <summary>
        /// Service side call stack.
        /// </summary>
        [DataMember]
        public string StackTrace
        {
            get;
            set;
        }

        /// <summary>
        /// Inner exception object mapped to a fault entity.
        /// </summary>
        [DataMember]
        public FaultNtt InnerFault
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a .Net or WCF fault object for faults that are not application fault exceptions.
        /// </summary>
        [DataMember]
        public object OuterFault
        {
            get;
            set;
        }

        /// <summary>
        /// When the exception is thrown in order to report to validation management system, then the validation exception object and/or validation reports are put into this member. The client can decide to display error messages on the client side. Then the client can process the validation reports in order to display the messages.
        /// </summary>
        [DataMember]
        public ValidationReport Report
        {
            get;
            set;
        }

        #endregion Public Members

        #region Constructors

        /// <summary>
        /// Preserves the message of a plain CLR or WCF Fault exception, that has no designated error code.
        /// </summary>
        /// <param name="Message"></param>
        public FaultNtt(string Message)
        {
            this.Message = Message;
            this.ErrorCode = GetErrorCode(Message);
        }

        /// <summary>
        /// Can be used to preserve the non-service fault and empty validation exceptions
        /// </summary>
        /// <param name="Message">Fault message</param>
        /// <param name="Type">Fault type</param>
        public FaultNtt(string Message, string Type)
        {
            this.Message = Message;
            this.Type = Type;
        }

        /// <summary>
        /// Creates a fault entity from a WCF service-side exception.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="mode">Level of detail copied into the fault</param>
        public FaultNtt(Exception ex, EnumSLWCFExceptionMode mode)
            : this(ex.Message, ex.GetType().FullName)
        {
            FaultException<FaultNtt> faultEx = null;

            // Null when ex is not a FaultException<FaultNtt>; the mode switch then copies nothing
            // from a nested Detail.
            faultEx = ex as FaultException<FaultNtt>;

            // The report is copied before the mode switch, so every mode carries it, including
            // None.
            if (ex is ValidationException)
            {
                this.Report = ((ValidationException)ex).Report;
            }

            // DeepOutDebug has no case of its own and falls to default, so it copies the same as
            // None.
            switch (mode)
            {
                case EnumSLWCFExceptionMode.Debug:
                case EnumSLWCFExceptionMode.DeepInDebug:
                    // Detail can be null even on a FaultException<FaultNtt>, so both checks guard
                    // the reads below.
                    if (faultEx != null && faultEx.Detail != null)
                    {
                        this.Id = faultEx.Detail.Id;
                        this.ObjectId = faultEx.Detail.ObjectId;
                        this.Timestamp = faultEx.Detail.Timestamp;
                        // This overwrites nothing set earlier, because the (Message, Type)
                        // constructor never sets ErrorCode.
                        this.ErrorCode = faultEx.Detail.ErrorCode;
                        this.ErrorDescription = faultEx.Detail.ErrorDescription;
                    }
                    // These come from ex itself, so they are set in both debug modes even when
                    // faultEx is null.
                    this.HelpLink = ex.HelpLink;
                    this.Source = ex.Source;
                    this.StackTrace = ex.StackTrace;
                    break;
                case EnumSLWCFExceptionMode.Info:
                    // Info passes on only the code of an already wrapped fault; other exceptions
                    // leave ErrorCode null.
                    if (faultEx != null && faultEx.Detail != null)
                    {
                        this.ErrorCode = faultEx.Detail.ErrorCode;
                    }
                    break;
                case EnumSLWCFExceptionMode.None:
                    break;
                default:
                    break;
            }

            // The whole InnerException chain is mapped recursively with the same mode, so the
            // nesting depth follows the chain.
            if (ex.InnerException != null)
                this.InnerFault = new FaultNtt(ex.InnerException, mode);
        }

        private string GetErrorCode(string message)
        {
            // With \d* the digits are optional, so a bare "APP" matches as well. Only the first
            // match counts, so "err VAL12 APP3" yields "VAL12".
            string MessagePattern = "APP(\\d*)|VAL(\\d*)|SEC(\\d*)";

            // Regex.Match throws on a null message, so the single-argument constructor needs a
            // non-null text.
            Match m = Regex.Match(message, MessagePattern);

            if (m.Success)
            {
                return m.Value;
            }
            else
            {
                // With no code prefix the whole message becomes the error code, so ErrorCode is
                // never null here.
                return message;
            }
        }

        #endregion Constructors

        #region Overrides

        /// <summary>
        /// For debugging purposes this class has overriden ToString.
        /// </summary>
        /// <returns>Fault message</returns>
        public override string ToString()
        {
            // A null Message or Type is formatted as an empty string, for example "'Boom' ()".
            return string.Format("'{0}' ({1})", Message, Type);
        }

        #endregion Overrides
    }
}
