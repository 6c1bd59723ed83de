/*
 * Contract for a source of Records: Load fills Records, optionally with forceReload, and the
 * events report list changes and errors as text.
 */
using System.Collections.Generic;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
   /// <summary>Interface for all record providers.</summary>
   public interface IRecordProvider
   {
      List<Record> Records { get; }
      bool isLoadTag { get; set; }
      bool isReadFileSize { get; set; }
      bool isAutoUpdate { get; set; }
      bool isReady { get; set; }

      event RecordsChange OnRecordsChange;
      event ErrorProvider OnErrorProvider;

      void Load(bool forceReload = false);
   }
}
