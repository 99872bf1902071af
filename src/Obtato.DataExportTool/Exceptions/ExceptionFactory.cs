/*
 * Creates exceptions by type through the parameterless constructor. OperationCanceledException
 * instead gets a fixed Japanese message saying processing was interrupted by a user operation.
 */
using System;

namespace Obtato.DataExportTool.Exceptions
{
    internal static class ExceptionFactory
    {
        public static TEx Create<TEx>() where TEx : Exception, new()
        {
            if (typeof(TEx) == typeof(ArgumentNullException))
            {
                return new ArgumentNullException() as TEx;
            }

            if (typeof(TEx) == typeof(OperationCanceledException))
            {
                return new OperationCanceledException("ユーザー操作によって処理が中断されました。") as TEx;
            }

            return new TEx();
        }

    }
}
