/*
 * Reads and writes one set of update settings (last update time, first-update flag, number of days
 * backwards) for a single document module, kept in a SQLite table chosen by MoneyModuleType. Set
 * MoneyModuleType before calling Load or Save, because GetTableName builds the table name from it
 * on each call. Both methods use the shared BaseApplication.AgendaConnection. Both return true on
 * success and false on any exception, and on failure they leave a message in ErrorMessage. Load
 * reads only the first row returned, and Save's UPDATE has no filter, so it writes every row in
 * the chosen table.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace MiniFrameS3.Components.Shared;

internal class DokladyUpdateSettingsWorker
{
    /// <summary>
    /// Chooses the settings table that Load and Save use; a value not listed in GetTableName makes
    /// both calls fail.
    /// </summary>
    public MoneyModuleTypeEnum MoneyModuleType { get; set; }
    public DateTime LastDateTimeUpdate { get; set; }
    public bool FirstUpdate { get; set; }
    public int NumberOfDaysBackwards { get; set; }

    /// <summary>
    /// Set only in the catch blocks of Load and Save and never cleared, so after a failure followed
    /// by a success it still holds the old message.
    /// </summary>
    public string ErrorMessage { get; private set; }

    //-LOAD-------------------------------------------------------------------------------------------------------------
    public async Task<bool> Load()
    {
        bool Result = false;

        try
        {
            using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText =
                    $"SELECT LastDateTimeUpdate, FirstUpdate, NumberOfDaysBackwards FROM {GetTableName()}";
                SqliteDataReader i = await cmd.ExecuteReaderAsync();
                // If the table has no rows, the properties keep their current values and Load
                // still returns true.
                if (i.Read())
                {
                    // Columns are read by name, so the SELECT list must keep these exact column
                    // names.
                    LastDateTimeUpdate = i.GetDateTime("LastDateTimeUpdate");
                    FirstUpdate = i.GetBoolean("FirstUpdate");
                    NumberOfDaysBackwards = i.GetInt32("NumberOfDaysBackwards");
                }
            }
        }
        catch (Exception ex)
        {
            // The localized prefix is joined with the exception text, and returning here skips
            // setting Result to true.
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
                // The table name is put into the text because SQL parameters can stand only for
                // values, not identifiers; the three values are bound as parameters below.
                cmd.CommandText =
                    $"UPDATE {GetTableName()} SET LastDateTimeUpdate = @LastDateTimeUpdate, FirstUpdate = @FirstUpdate, NumberOfDaysBackwards = @NumberOfDaysBackwards";

                // Each placeholder name must match the one in CommandText, or the command fails
                // and Save returns false.
                cmd.Parameters.AddWithValue("@LastDateTimeUpdate", LastDateTimeUpdate);
                cmd.Parameters.AddWithValue("@FirstUpdate", FirstUpdate);
                cmd.Parameters.AddWithValue("@NumberOfDaysBackwards", NumberOfDaysBackwards);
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

    /// <summary>
    /// Maps each module type to its own table, for example Prodejka gives "ProdejkyUpdateSettings".
    /// Any other value returns an empty string, which leaves the SQL with no table name, so the
    /// command throws and the caller returns false.
    /// </summary>
    private string GetTableName()
    {
        string Result = string.Empty;

        switch (MoneyModuleType)
        {
            case MoneyModuleTypeEnum.FakturaVystavena:
                Result = "VystaveneFakturyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.FakturaPrijata:
                Result = "PrijateFakturyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.ObjednavkaVystavena:
                Result = "VystaveneObjednavkyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.ObjednavkaPrijata:
                Result = "PrijateObjednavkyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.NabidkaVystavena:
                Result = "VystaveneNabidkyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.NabidkaPrijata:
                Result = "PrijateNabidkyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.PoptavkaVystavena:
                Result = "VystavenePoptavkyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.PoptavkaPrijata:
                Result = "PrijatePoptavkyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.DodaciListVystaveny:
                Result = "VystaveneDodaciListyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.DodaciListPrijaty:
                Result = "PrijateDodaciListyUpdateSettings";
                break;
            case MoneyModuleTypeEnum.Prodejka:
                Result = "ProdejkyUpdateSettings";
                break;
        }

        return Result;
    }
}
