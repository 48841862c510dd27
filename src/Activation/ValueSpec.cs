namespace Activation;

/// <summary>
/// One heap variable. Type is the slot kind VariableAllocator gives it, IsOptional marks it
/// exported, DefaultValue is its initial heap value and Modifier its sync interpolation.
/// </summary>
internal sealed class ValueSpec
{
    public ValueSpec(string name, string format, Priority type, bool isOptional, object defaultValue, Qualifier? modifier)
    {
        Name = name;
        Format = format;
        Type = type;
        IsOptional = isOptional;
        DefaultValue = defaultValue;
        Modifier = modifier;
    }

    public string Name { get; }

    /// <summary>The Udon type name, written as `name: %Format`.</summary>
    public string Format { get; }

    public Priority Type { get; }

    public bool IsOptional { get; }

    public object DefaultValue { get; }

    public Qualifier? Modifier { get; }
}
