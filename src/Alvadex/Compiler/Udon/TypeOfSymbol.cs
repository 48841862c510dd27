/*
 * Holds a typeof(T) operand as its symbol text; null or empty symbols throw, and symbol "X" prints
 * as "typeof:X".
 */
namespace Alvadex.Compiler.Udon
{
    /// <summary>
    /// A `typeof(T)` value, kept as its source symbol.
    /// </summary>
    public sealed class TypeOfSymbol
    {
        public TypeOfSymbol(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                throw new System.ArgumentException("A type-of value needs a symbol to resolve.", nameof(symbol));
            }

            Symbol = symbol;
        }

        public string Symbol { get; }

        public override string ToString() => "typeof:" + Symbol;
    }
}
