using Microsoft.Data.Sqlite;
using System.Data;
using System.Data.Common;
using Microsoft.Win32;


namespace MiniFrameS3.Components.Shared
{
    // Tato třída načítá a ukládá informaci o tom kdy poslední probahla synchronizace skladových zásob zobrazených v agendě
    internal class SkladoveZasobyUpdateSettingsWorker
    {
        /// <summary>
        /// Vrací nebo nastavuje dřívější datum a čas kdy se naposledy spustila synchronizace.
        /// </summary>
        public DateTime LastDateTimeUpdate { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující zda se jedná o první synchronizaci.
        /// </summary>
        public bool FirstUpdate { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje bílím oddělená seznam čísel skladů, u kterých probíhá synchronizace.
        /// </summary>
        public string SkladyIDs { get; set; }

        /// <summary>
        /// Vrací textový popis chybového hlášení.
        /// </summary>
        public string ErrorMessage { get; private set; }



        /// <summary>
        /// Načte nastavení synchronizace.
        /// </summary>
        /// <returns>V případě že nastane chyba během procesu načítání vrací false, jinak true.</returns>
        public async Task<bool> Load()
        {
            bool Result = false;
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // Only the first row is read, while the UPDATE in Save has no WHERE and writes
                    // every row, so the table is expected to hold one row.
                    cmd.CommandText = "SELECT LastDateTimeUpdate, FirstUpdate, SkladyIDs FROM SkladoveZasobyUpdateSettings";
                    SqliteDataReader sqliteDataReader = await cmd.ExecuteReaderAsync();
                    // With no row, the properties keep their current values and Load still returns
                    // true.
                    if (sqliteDataReader.Read())
                    {
                          // GetDateTime and GetBoolean throw on NULL or unreadable values; the
                          // catch turns that into false with ErrorMessage.
                          this.LastDateTimeUpdate = sqliteDataReader.GetDateTime("LastDateTimeUpdate");
                        this.FirstUpdate =sqliteDataReader.GetBoolean("FirstUpdate");
                        this.SkladyIDs=sqliteDataReader.GetString("SkladyIDs");
                    }
                }
            }
            catch (Exception E)
            {
                this.ErrorMessage = string.Format("Při načítání nastavení aktualizace došlo k chybě. {0}", E.Message);
                return Result;
            }

            Result = true;

            return Result;
        }

        /// <summary>
        /// Uloží nastavení synchronizace.
        /// </summary>
        /// <returns>V případě že nastane chyba během procesu ukládání vrací false, jinak true.</returns>
        public async Task<bool> Save()
        {
            bool Result = false;
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // If the table is empty nothing is written, yet Save returns true, so the row
                    // must already exist.
                    cmd.CommandText = "UPDATE SkladoveZasobyUpdateSettings SET LastDateTimeUpdate = @LastDateTimeUpdate, FirstUpdate = @FirstUpdate, SkladyIDs = @SkladyIDs";
                    // Microsoft.Data.Sqlite binds DateTime as text and bool as 0/1, which
                    // GetDateTime and GetBoolean in Load read back.
                    cmd.Parameters.AddWithValue("@LastDateTimeUpdate", this.LastDateTimeUpdate);
                    cmd.Parameters.AddWithValue("@FirstUpdate", this.FirstUpdate);
                    cmd.Parameters.AddWithValue("@SkladyIDs", this.SkladyIDs);

                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception E)
            {
                this.ErrorMessage = string.Format("Při ukládání nastavení aktualizace došlo k chybě. {0}", E.Message);
                return Result;
            }

            Result = true;

            return Result;
        }
    }
}
