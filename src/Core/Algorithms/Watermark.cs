/*
 * Holds a running minimum or maximum; TryAdvance accepts only a strictly better candidate, so it
 * rejects equal values.
 */
namespace Core.Algorithms
{
internal struct Watermark
{
private long current;
private readonly bool tracksMinimum;
public Watermark(long initial,bool tracksMinimum){current=initial;this.tracksMinimum=tracksMinimum;}
public long CurrentExtreme{get{return current;}}
public bool TryAdvance(long candidate){if((tracksMinimum&&candidate>=current)||(!tracksMinimum&&candidate<=current)){return false;}current=candidate;return true;}}
}
