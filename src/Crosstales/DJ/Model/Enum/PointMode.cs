namespace Crosstales.DJ.Model.Enum
{
   /// <summary>How a loop or event point gives its position: normalized (0..1), in seconds or in samples.</summary>
   public enum PointMode
   {
      NORMALIZED,
      SECONDS,
      SAMPLES
   }
}
