/*
 * Holds the diagnostic identifier strings UDN0002 through UDN0015 as string constants. Each value
 * is its member name in upper case, so callers can name a code without repeating the literal.
 */
using System.Runtime.CompilerServices;

namespace Activation;

internal static class DiagnosticCodes
{
    public const string Udn0002 = "UDN0002";
    public const string Udn0003 = "UDN0003";
    public const string Udn0004 = "UDN0004";
    public const string Udn0005 = "UDN0005";
    public const string Udn0006 = "UDN0006";
    public const string Udn0007 = "UDN0007";
    public const string Udn0008 = "UDN0008";
    public const string Udn0009 = "UDN0009";
    public const string Udn0010 = "UDN0010";
    public const string Udn0011 = "UDN0011";
    public const string Udn0012 = "UDN0012";
    public const string Udn0013 = "UDN0013";
    public const string Udn0014 = "UDN0014";
    public const string Udn0015 = "UDN0015";
}
