/*
 * Fixed-size ring buffer that keeps the latest entries, with a capacity below 1 acting as 1;
 * Snapshot returns them oldest first, e.g. capacity 2 after a, b, c gives b, c.
 */
using System;
using System.Collections.Generic;
namespace Core.Algorithms
{
internal sealed class RecentLog
{
private readonly string[]buffer;
private int next;
private int count;
public RecentLog(int capacity){buffer=new string[Math.Max(1,capacity)];}
public void Add(string entry){buffer[next]=entry;next=(next+1)%buffer.Length;if(count<buffer.Length){count++;}}
public IReadOnlyList<string>Snapshot(){List<string>entries=new(count);for(int offset=0;offset<count;offset++){entries.Add(buffer[(next-count+offset+buffer.Length)%buffer.Length]);}return entries;}}
}
