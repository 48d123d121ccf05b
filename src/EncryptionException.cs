/*
 * An exception whose message reads "<code> in <method name>". It keeps the failure code and the
 * throwing method so that callers can inspect them.
 */
using System;
using System.Reflection;

/// <summary>Raised by EncryptionExtensions; Code tells what failed and Method where.</summary>
public class EncryptionException : Exception
{
    public enum Code
    {
        InvalidInputValues,
        EncryptionFailure,
        DecryptionFailure
    }

    public EncryptionException(Code code, MethodBase method) : this(code, null, method) { }

    /// <summary>
    /// method must not be null, because its Name is read to build the message.
    /// </summary>
    public EncryptionException(Code code, Exception inner, MethodBase method)
        : base(code + " in " + method.Name, inner)
    {
        ErrorCode = code;
        Method = method;
    }

    public Code ErrorCode { get; private set; }

    public MethodBase Method { get; private set; }
}
