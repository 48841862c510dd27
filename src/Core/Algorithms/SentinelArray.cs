/*
 * Int slots prefilled with int.MinValue as an empty marker; TryLoad reports false for unset slots,
 * so storing int.MinValue reads back as empty.
 */
using System;
namespace Core.Algorithms
{
internal sealed class SentinelArray
{
private readonly int[]slots;
public SentinelArray(int size){slots=new int[Math.Max(1,size)];for(int index=0;index<slots.Length;index++){slots[index]=Sentinels.Sentinel;}}
public void Store(int index,int value){slots[index]=value;}
public bool TryLoad(int index,out int value){value=slots[index];return Sentinels.IsValid(value);}}
}
