/*
 * Exception for a failed call that keeps the ErrorCode and its description as properties, while
 * the message joins the function name, the code and the description.
 */
using System;
using BraroLin.IxbeNia.GalroNix.OLE;

namespace BraroLin.IxbeNia.GalroNix.ManagedCelDriver.Objects.Exceptions
{
    internal sealed class ErrorCodeException : Exception
    {
        public ErrorCode ErrorCode { get; private set; }
        public string ErrorDescription { get; private set; }

        public ErrorCodeException(string functionName, ErrorCode errorCode, string errorDescription)
            : base(string.Format("Ошибка вызова функции {0} = {1}: {2}", functionName, errorCode, errorDescription))
        {
            this.ErrorCode = errorCode;
            this.ErrorDescription = errorDescription;
        }
    }
}
