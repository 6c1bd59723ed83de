/*
 * Event handler signatures for the DJ players, record providers and sets. Most carry the Record
 * the event concerns, and some add a progress value, loop point, play time or error text.
 */
using Crosstales.DJ.Model;

namespace Crosstales.DJ
{
   public delegate void PlaybackStart(Record record);
   public delegate void PlaybackEnd(Record record);
   public delegate void BufferingStart(Record record);
   public delegate void BufferingEnd(Record record);
   public delegate void BufferingProgressUpdate(Record record, float progress);
   public delegate void AudioStart(Record record);
   public delegate void AudioEnd(Record record);
   public delegate void LoopPositionReached(Record record, LoopPoint loopPoint);
   public delegate void AudioPlayTimeUpdate(Record record, float playtime);
   public delegate void ErrorInfo(Record record, string info);
   public delegate void Cached(Record record);
   public delegate void RecordChange(Record record);
   /// <summary>
   /// Carries no record, since it reports a change to a whole list rather than to one record.
   /// </summary>
   public delegate void RecordsChange();
   public delegate void FilterChange();
   public delegate void ErrorProvider(string info);
}
