/*
 * Exception type named for IAP errors. Its three constructors pass the message and inner exception
 * straight to Exception.
 */
using System;

public class IAPException : Exception
{
    public IAPException()
        : base()
    {
    }

    public IAPException(string message)
        : base (message)
    {
    }

    public IAPException(string message, Exception inner)
        : base (message, inner)
    {
    }
}
