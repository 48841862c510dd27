/*
 * Declares four internal enumerations whose members carry only positional names, so each member's
 * value is its index from zero. Opcode has thirty-three members, Access and Qualifier have three
 * each, and Priority has five.
 */
namespace Activation;

internal enum Opcode
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4,
    Value5,
    Value6,
    Value7,
    Value8,
    Value9,
    Value10,
    Value11,
    Value12,
    Value13,
    Value14,
    Value15,
    Value16,
    Value17,
    Value18,
    Value19,
    Value20,
    Value21,
    Value22,
    Value23,
    Value24,
    Value25,
    Value26,
    Value27,
    Value28,
    Value29,
    Value30,
    Value31,
    Value32
}
internal enum Access
{
    Value0,
    Value1,
    Value2
}
internal enum Qualifier
{
    Value0,
    Value1,
    Value2
}
internal enum Priority
{
    Value0,
    Value1,
    Value2,
    Value3,
    Value4
}
