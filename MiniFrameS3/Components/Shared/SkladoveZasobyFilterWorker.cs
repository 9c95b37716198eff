using Microsoft.Maui.Graphics.Text;
using Microsoft.Data.Sqlite;
using System.Data.Common;

namespace MiniFrameS3.Components.Shared
{
    // Tato třída slouží k načítání a ukládání definice filtru pro stránku SkladoveZasoby z/do databáze
    internal class SkladoveZasobyFilterWorker
    {
        //--- pole filtru

        /// <summary>
        /// Vrací nebo nastavuje číslo skladu. Když hodnota je rovna 0, filtruje se podle všech skladů.
        /// </summary>
        public int Sklad { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje číslo skladové skupiny.
        /// </summary>
        public string SkladSkladovaSkupina { get; set; }


        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli se má v seznamu zobrazovat úsporný mód.
        /// </summary>
        public bool UsporneZobrazeni { get; set; }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli se má v seznamu zobrazovat sdph.
        /// </summary>
        public bool UseCenaSDPH { get; set; }
 
        /// <summary>
        /// Vrací nebo nastavuje hodnotu indikující, jestli se má zobrazit tlačítko pro rychlé vytváření skladové zásoby.
        /// </summary>
        public bool UseRychleVkladani { get; set; }
        
        /// <summary>
        /// Vrací nebo nastavuje název pole, podle hodnoty se kterým je seznam seřazen.
        /// </summary>
        public string OrderField { get; set; }

        /// <summary>
        /// Vrací textovou popiska chybové hlášky.
        /// </summary>
        public string ErrorMessage { get; private set; }


        /// <summary>
        /// Načte filtr pro stránku SkladovaZasoba.
        /// </summary>
        /// <returns>Vrací true byl-li požadavek v pořádku splněn, jinak false.</returns>
        public async Task<bool> Load()
        {
            bool Result = false;
          
            string data = string.Empty;
            try
            {
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // One row per page in Filtry, keyed by ObjectName; Settings holds the XML text
                    // written by SimpleSettings.
                    cmd.CommandText = "SELECT Settings FROM Filtry WHERE ObjectName = 'SkladoveZasoby'";

                    object objResult = await cmd.ExecuteScalarAsync();
                    // With no row, data stays empty. A NULL column comes back as DBNull, whose
                    // ToString is empty. Either way the defaults below apply.
                    if (objResult!=null)
                    {
                        data= objResult.ToString();
                    }
                }
            }
            catch(Exception E)
            {
                // The properties keep their previous values when this returns false.
                this.ErrorMessage = string.Format("Při načítání filtru došlo k chybě. {0}", E.Message);
                return Result;
            }

            // Unparsable stored text also yields defaults. A stored non-numeric Sklad or
            // non-boolean flag throws from the Read calls, outside the try.
            SimpleSettings ss = new SimpleSettings(data, false);

            // Defaults: Sklad 0 and group "0", which IsDefaultFilter treats as unfiltered; compact
            // view on, prices with VAT on, quick insert off, ordered by Popis.
            this.Sklad = ss.ReadInteger("main", "Sklad", 0);
            this.SkladSkladovaSkupina = ss.ReadString("main", "SkladSkladovaSkupina", "0");
            this.UsporneZobrazeni = ss.ReadBool("main", "UsporneZobrazeni", true);

            this.UseCenaSDPH = ss.ReadBool("main", "UseCenaSDPH", true);

            this.UseRychleVkladani = ss.ReadBool("main", "UseRychleVkladani", false);
            this.OrderField = ss.ReadString("main", "OrderField", "Popis");
            

            Result = true;

            return Result;
        }

        /// <summary>
        /// Uloží filtr pro stránku SkladovaZasoba.
        /// </summary>
        /// <returns>Vrací true byl-li požadavek v pořádku splněn, jinak false.</returns>
        public async Task<bool> Save()
        {
            bool Result = false;

            //--- načtu definici filtru
            SimpleSettings ss = new SimpleSettings(string.Empty, false);

            ss.WriteInteger("main", "Sklad", this.Sklad, false);
            ss.WriteString("main", "SkladSkladovaSkupina", this.SkladSkladovaSkupina, false);
            ss.WriteBool("main", "UsporneZobrazeni", this.UsporneZobrazeni, false);

            ss.WriteBool("main", "UseCenaSDPH", this.UseCenaSDPH, false);

            ss.WriteBool("main", "UseRychleVkladani", this.UseRychleVkladani, false);
            ss.WriteString("main", "OrderField", this.OrderField, false);


            // String mode, so this fills OutputString, which is written below.
            ss.Save();

            //--- zjistím jestli je filtr uložen v Db
            try
            {
                int ID = 0;
                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    // ID 0 means no row exists yet and an INSERT follows; otherwise the existing
                    // row is updated by ID.
                    cmd.CommandText = "SELECT ID FROM Filtry WHERE ObjectName = 'SkladoveZasoby'";
                    object objResult = await cmd.ExecuteScalarAsync();
                    if (objResult != null)
                    {
                        ID = Convert.ToInt32(objResult.ToString());
                    }
                }

                bool ID_is_zero = (ID == 0);

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (ID_is_zero)
                    {
                        cmd.CommandText = "INSERT INTO Filtry (ObjectName, Settings) VALUES (@ObjectName, @Settings)";
                    }
                    else
                    {
                        // ObjectName is rewritten with the same value.
                        cmd.CommandText = "UPDATE Filtry SET ObjectName = @ObjectName, Settings = @Settings WHERE ID = @ID";
                    }
                    cmd.Parameters.AddWithValue("@ObjectName", "SkladoveZasoby");
                    cmd.Parameters.AddWithValue("@Settings", ss.OutputString);
                    if (!ID_is_zero)
                    {
                        cmd.Parameters.AddWithValue("@ID", ID);
                    }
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
        /// Vrací hodnotu indikující, jestli filtr je přednastavený tzv. default 
        /// </summary>
        /// <returns>Vrací true když filtr je nastaven jako výchozí, false s mimo případe.</returns>
        public bool IsDefaultFilter()
        {
            // Only warehouse and group count; the display and sort options are ignored. The group
            // is compared with the string "0", so an empty or null group is not default.
            bool Result = false;

            if (this.Sklad != 0)
            {
                return Result;
            }

            if (this.SkladSkladovaSkupina != "0")
            {
                return Result;
            }

            Result = true;

            return Result;
        }
    }
}
