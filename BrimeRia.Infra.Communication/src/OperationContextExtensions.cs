/*
 * Lets an OperationContext read one incoming header by name and namespace, giving default(T) when
 * the context, its incoming headers or that header is missing.
 */
using System.ServiceModel;

namespace BrimeRia.Infra.Communication
{
    public static class OperationContextExtensions
    {
        #region Methods
        public static T GetHeaderValue<T>(this OperationContext Context, string headerName, string headerNamespace)
        {
            if (Context == null || Context.IncomingMessageHeaders == null)
                return default(T);

            int index = Context.IncomingMessageHeaders.FindHeader(headerName, headerNamespace);
            if (index >= 0)
                return Context.IncomingMessageHeaders.GetHeader<T>(index);

            return default(T);
        }
        #endregion //Methods
    }

}
