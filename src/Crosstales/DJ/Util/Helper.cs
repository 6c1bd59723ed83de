namespace Crosstales.DJ.Util
{
   /// <summary>Various helper functions.</summary>
   public abstract class Helper : Crosstales.Common.Util.BaseHelper
   {
      /// <summary>Checks if the current platform is supported (the platforms the Turntable has a path for).</summary>
      public static bool isSupportedPlatform => isWindowsPlatform || isMacOSPlatform || isLinuxPlatform || isAndroidPlatform || isWSABasedPlatform || isWebGLPlatform;
   }
}
