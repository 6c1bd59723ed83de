namespace Crosstales.DJ.Util
{
   /// <summary>Configuration of the asset.</summary>
   public static class Config
   {
      /// <summary>Enable or disable debug logging.</summary>
      public static bool DEBUG = false;

      /// <summary>Size of the streaming-chunk in KB.</summary>
      public static int DEFAULT_CHUNKSIZE = 4096;

      /// <summary>Size of the buffer in KB.</summary>
      public static int DEFAULT_BUFFERSIZE = 64;

      /// <summary>Size of the cache stream in KB.</summary>
      public static int DEFAULT_CACHESTREAMSIZE = 32768;

      /// <summary>Maximal size of the cache stream in KB (times 1024 it must still fit an int).</summary>
      public static int MAX_CACHESTREAMSIZE = 524288;
   }
}
