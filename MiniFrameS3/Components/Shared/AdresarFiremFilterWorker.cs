/*
 * Loads and saves the filter of the business directory page as one settings text in table Filtry,
 * in the row whose ObjectName is 'AdresarFirem'. Both methods run on
 * BaseApplication.AgendaConnection, so that connection must be open first. The settings text holds
 * a single bool, section "main", key UseFirmyICO. A database error does not throw out of Load or
 * Save: they set ErrorMessage and return false.
 */
using Microsoft.Data.Sqlite;

namespace MiniFrameS3.Components.Shared
{
    // Tato třída slouží k načítání a ukládání definice filtru pro stránku AdresarFirem z/do databáze
    internal class AdresarFiremFilterWorker
    {
        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli se mají zobrazovat jen adresy s vyplněným IČO.
        /// </summary>
        public bool UseFirmyICO { get; set; }

        /// <summary>
        /// Vrací textovou popiska chybové hlášky.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Načte filtr pro stránku AdresarFirem.
        /// </summary>
        public async Task<bool> Load()
        {
            bool Result = false;

            // Stays empty when the row is missing. SimpleSettings is then built from empty text
            // and ReadBool is given false as its default, so a missing filter reads as no
            // restriction.
            string data = string.Empty;
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT Settings FROM Filtry WHERE ObjectName = 'AdresarFirem'";

                    object objResult = await cmd.ExecuteScalarAsync();
                    // ExecuteScalarAsync gives null when no row matches. A NULL Settings column
                    // comes back as DBNull, whose ToString is empty, so it is read like a missing
                    // row.
                    if (objResult != null)
                    {
                        data = objResult.ToString();
                    }
                }
            }
            catch (Exception E)
            {
                this.ErrorMessage = string.Format("Při načítání filtru došlo k chybě. {0}", E.Message);
                // On failure UseFirmyICO keeps whatever value it had before the call.
                return Result;
            }

            // Parsing runs outside the try, so an exception thrown here leaves the method instead
            // of setting ErrorMessage.
            SimpleSettings ss = new SimpleSettings(data, false);
            this.UseFirmyICO = ss.ReadBool("main", "UseFirmyICO", false);

            Result = true;
            return Result;
        }

        /// <summary>
        /// Uloží filtr pro stránku AdresarFirem.
        /// </summary>
        public async Task<bool> Save()
        {
            bool Result = false;

            // The settings are built from empty text, so the stored Settings is replaced as a
            // whole by a text holding only UseFirmyICO.
            SimpleSettings ss = new SimpleSettings(string.Empty, false);
            ss.WriteBool("main", "UseFirmyICO", this.UseFirmyICO, false);
            ss.Save();

            try
            {
                // 0 means no filter row exists yet. It selects INSERT below, otherwise UPDATE of
                // that ID.
                int ID = 0;
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT ID FROM Filtry WHERE ObjectName = 'AdresarFirem'";
                    object objResult = await cmd.ExecuteScalarAsync();
                    if (objResult != null)
                    {
                        ID = Convert.ToInt32(objResult.ToString());
                    }
                }

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (ID == 0)
                    {
                        cmd.CommandText = "INSERT INTO Filtry (ObjectName, Settings) VALUES (@ObjectName, @Settings)";
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE Filtry SET Settings = @Settings WHERE ID = @ID";
                        cmd.Parameters.AddWithValue("@ID", ID);
                    }
                    // Added in both branches, though only the INSERT text names @ObjectName.
                    cmd.Parameters.AddWithValue("@ObjectName", "AdresarFirem");
                    cmd.Parameters.AddWithValue("@Settings", ss.OutputString);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception E)
            {
                this.ErrorMessage = string.Format("Při ukládání filtru došlo k chybě. {0}", E.Message);
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// True when no restriction is set.
        /// </summary>
        public bool IsDefaultFilter()
        {
            // UseFirmyICO is the only restriction, so the filter is default exactly when it is
            // off.
            return !this.UseFirmyICO;
        }
    }
}
