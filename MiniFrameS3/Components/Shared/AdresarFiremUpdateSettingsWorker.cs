/*
 * Reads and writes the two synchronisation values of the business directory on
 * BaseApplication.AgendaConnection. Load takes the first row, and Save rewrites every row of the
 * table. Both report a failure through ErrorMessage and a false result. System.Data supplies the
 * column-name overloads of GetDateTime and GetBoolean used in Load.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace MiniFrameS3.Components.Shared;

/// <summary>
/// Reads and writes the synchronisation settings of the business directory (the single row of
/// AdresarFiremUpdateSettings).
/// </summary>
internal class AdresarFiremUpdateSettingsWorker
{
    /// <summary>
    /// When the table has no row, Load leaves this and FirstUpdate untouched, so they keep
    /// DateTime.MinValue and false unless set earlier.
    /// </summary>
    public DateTime LastDateTimeUpdate { get; set; }
    public bool FirstUpdate { get; set; }

    public string ErrorMessage { get; private set; }

    //-LOAD-------------------------------------------------------------------------------------------------------------
    public async Task<bool> Load()
    {
        bool Result = false;

        try
        {
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = "SELECT LastDateTimeUpdate, FirstUpdate FROM AdresarFiremUpdateSettings";
                SqliteDataReader i = await cmd.ExecuteReaderAsync();
                // Only the first row is read. Any further rows are ignored.
                if (i.Read())
                {
                    LastDateTimeUpdate = i.GetDateTime("LastDateTimeUpdate");
                    FirstUpdate = i.GetBoolean("FirstUpdate");
                }
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Při načítání nastavení aktualizace došlo k chybě. {ex.Message}";
            return Result;
        }

        Result = true;
        return Result;
    }

    //-SAVE-------------------------------------------------------------------------------------------------------------
    public async Task<bool> Save()
    {
        bool Result = false;

        try
        {
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // The statement has no WHERE clause, so it sets every row. On an empty table it
                // changes nothing and raises no error, and Save still returns true.
                cmd.CommandText = "UPDATE AdresarFiremUpdateSettings SET LastDateTimeUpdate = @LastDateTimeUpdate, FirstUpdate = @FirstUpdate";
                cmd.Parameters.AddWithValue("@LastDateTimeUpdate", LastDateTimeUpdate);
                cmd.Parameters.AddWithValue("@FirstUpdate", FirstUpdate);
                await cmd.ExecuteNonQueryAsync();
            }
        }
        catch (Exception ex)
        {
            ErrorMessage = $"Při ukládání nastavení aktualizace došlo k chybě. {ex.Message}";
            return Result;
        }

        Result = true;
        return Result;
    }
}
