namespace Crosstales.DJ.Provider
{
   /// <summary>Interface for record providers that keep their records in a DB-file.</summary>
   public interface IRecordProviderDB : IRecordProvider
   {
      bool hasDBFile { get; }
      string DBFilePath { get; }

      void SaveDB(string filePath = "");
      void LoadDB(string filePath = "");
      void DeleteDB();
   }
}
