/*
 * Create gives an inactive, visible slot at level zero, unlike default(Slot), which is not
 * visible.
 */
namespace Core.Algorithms
{
internal struct Slot
{
public static Slot Create
{
get
{
return new Slot
{
Active=false,
Visible=true,
Level=0,

};
}
}
public bool Active;public bool Visible;
public int Level;
}
}
