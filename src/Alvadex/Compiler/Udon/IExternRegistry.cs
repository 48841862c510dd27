/*
 * Answers whether an extern signature is supported, and whether a type named by udonName is.
 */
namespace Alvadex.Compiler.Udon;

public interface IExternRegistry
{
    bool IsSupported(string signature);
    bool IsTypeSupported(string udonName);
}
