namespace Activation;

/// <summary>
/// One heap variable. Kind is the slot kind VariableAllocator gives it, IsExported marks it
/// exported, DefaultValue is its initial heap value and Interpolation its sync interpolation.
/// </summary>
internal sealed class ValueSpec
{
    public ValueSpec(string name, string typeName, Priority kind, bool isExported, object defaultValue, Qualifier? interpolation)
    {
        Name = name;
        TypeName = typeName;
        Kind = kind;
        IsExported = isExported;
        DefaultValue = defaultValue;
        Interpolation = interpolation;
    }

    public string Name { get; }

    /// <summary>The Udon type name, written as `name: %TypeName`.</summary>
    public string TypeName { get; }

    public Priority Kind { get; }

    public bool IsExported { get; }

    public object DefaultValue { get; }

    public Qualifier? Interpolation { get; }
}
