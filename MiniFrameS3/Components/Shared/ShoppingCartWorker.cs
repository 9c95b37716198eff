/*
 * Keeps one shopping cart, its header row in the SQLite table Kosik and its item rows in
 * KosikPolozky, in step with an in-memory ShoppingCart and item list. All of this goes through
 * BaseApplication.AgendaConnection. Load finds or creates the draft cart, fills
 * CurrentShoppingCart, may generate a variable symbol from a settings template and a stored
 * counter, and can fill Items. Each method that changes items first writes the item rows.
 * MakeSummation then reloads Items and rebuilds the header totals, VAT-rate text and average
 * discount, and Save writes the header back, so the stored header follows the stored items. Most
 * methods report failure by returning false and setting ErrorMessage; the variable-symbol step in
 * Load and IsAnyShoppingCartRozpracovano let database exceptions through.
 */
using System.Data;
using Microsoft.Data.Sqlite;

namespace MiniFrameS3.Components.Shared
{
    /// <summary>
    /// Holds one cart at a time. CurrentShoppingCart.ID is the key for both the header SQL and the
    /// item SQL, so a cart must be loaded before Save, Delete, LoadItems or any item method can
    /// touch the intended rows.
    /// </summary>
    public class ShoppingCartWorker
    {
        /// <summary>
        /// Load and Clear replace this with a fresh default object through
        /// MakeNewCurrentShoppingCart, so references that callers took earlier still point at the
        /// old instance.
        /// </summary>
        public ShoppingCart CurrentShoppingCart { get; set; }
        /// <summary>
        /// Every failing path sets this to a Czech message, usually with the exception text
        /// appended. No method here clears it on success, so it is only meaningful right after a
        /// call that returned false.
        /// </summary>
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Each LoadItems call assigns a new list here. MakeSummation and every item-editing method
        /// call LoadItems, so afterwards the list mirrors the KosikPolozky rows of the current
        /// cart.
        /// </summary>
        public List<ShoppingCartItem> Items { get; set; }

        /// <summary>
        /// Returns true when the header, and the items if LoadItems is set, were read. KosikID 0
        /// means the draft cart: the first row whose Stav equals Rozpracovano is reused, and a new
        /// default row is inserted if none exists. Any other KosikID is read directly and fails
        /// with a not-found message when no row matches.
        /// </summary>
        public async Task<bool> Load(int KosikID, bool LoadItems)
        {
            var Result = false;

            // The defaults are set before any lookup so that a newly inserted row receives them.
            // It also means a failed load leaves a blank cart in memory rather than the previously
            // loaded one.
            MakeNewCurrentShoppingCart();

            var Id = 0;

            try
            {
                if (KosikID == 0)
                {
                    using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                    {
                        // ExecuteScalarAsync gives the first column of the first row, or null when
                        // no draft exists. In that case Id stays 0, which triggers the insert
                        // below. The state value is formatted into the SQL text as an integer.
                        cmd.CommandText = string.Format("SELECT ID FROM Kosik WHERE Stav = {0}", (int)ShoppingCartStavType.Rozpracovano);
                        var id = await cmd.ExecuteScalarAsync();
                        if (id != null)
                        {
                            Id = Convert.ToInt32(id.ToString());
                        }
                    }

                    // Id still being 0 means no draft was found, so a new header row is created
                    // from the defaults set above.
                    if (Id == 0)
                    {
                        using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                        {
                            // The column list matches the UPDATE in Save. A column added to Kosik
                            // must also be added to Save, to the reader mapping below and to
                            // MakeNewCurrentShoppingCart, or it will not be written, read or
                            // initialised.
                            cmd.CommandText = "INSERT INTO Kosik (Stav, MoneyDoklad, MoneyIdentifikator, MoneyCislo, MoneyYear, PridatMoneyAdresu, AktualizovatMoneyAdresu, AdresaCislo, AdresaGUID, AdresaNazev, AdresaUlice, AdresaPSC, AdresaMisto, AdresaStat, KonPrijCislo, KonPrijGUID, KonPrijNazev, KonPrijUlice, KonPrijPSC, KonPrijMisto, KonPrijStat, AdresaEmail, AdresaTelefon, AdresaICO, AdresaDIC, KonPrijICO, KonPrijDIC, AdresaSleva, AdresaCeny, CelkemBDPH, CelkemSDPH, Poznamka, LastChangeDateTime, Stredisko, Zakazka, Cinnost, AdresaNazev_Lower, MoneyTypOP, VarSymbol, SazbyDPHText, Sleva, ZpusobPlatby, PridatMoneyKonPrij, KonPrijEmail, KonPrijTelefon) VALUES (@Stav, @MoneyDoklad, @MoneyIdentifikator, @MoneyCislo, @MoneyYear, @PridatMoneyAdresu, @AktualizovatMoneyAdresu, @AdresaCislo, @AdresaGUID, @AdresaNazev, @AdresaUlice, @AdresaPSC, @AdresaMisto, @AdresaStat, @KonPrijCislo, @KonPrijGUID, @KonPrijNazev, @KonPrijUlice, @KonPrijPSC, @KonPrijMisto, @KonPrijStat, @AdresaEmail, @AdresaTelefon, @AdresaICO, @AdresaDIC, @KonPrijICO, @KonPrijDIC, @AdresaSleva, @AdresaCeny, @CelkemBDPH, @CelkemSDPH, @Poznamka, @LastChangeDateTime, @Stredisko, @Zakazka, @Cinnost, @AdresaNazev_Lower, @MoneyTypOP, @VarSymbol, @SazbyDPHText, @Sleva, @ZpusobPlatby, @PridatMoneyKonPrij, @KonPrijEmail, @KonPrijTelefon)";
                            cmd.Parameters.AddWithValue("@Stav", CurrentShoppingCart.Stav);
                            cmd.Parameters.AddWithValue("@MoneyDoklad", CurrentShoppingCart.MoneyDoklad);
                            cmd.Parameters.AddWithValue("@MoneyIdentifikator", CurrentShoppingCart.MoneyIdentifikator);
                            cmd.Parameters.AddWithValue("@MoneyCislo", CurrentShoppingCart.MoneyCislo);
                            cmd.Parameters.AddWithValue("@MoneyYear", CurrentShoppingCart.MoneyYear);
                            cmd.Parameters.AddWithValue("@PridatMoneyAdresu", CurrentShoppingCart.PridatMoneyAdresu);
                            cmd.Parameters.AddWithValue("@AktualizovatMoneyAdresu", CurrentShoppingCart.AktualizovatMoneyAdresu);
                            cmd.Parameters.AddWithValue("@AdresaCislo", CurrentShoppingCart.AdresaCislo);
                            cmd.Parameters.AddWithValue("@AdresaGUID", CurrentShoppingCart.AdresaGUID);
                            cmd.Parameters.AddWithValue("@AdresaNazev", CurrentShoppingCart.AdresaNazev);
                            cmd.Parameters.AddWithValue("@AdresaUlice", CurrentShoppingCart.AdresaUlice);
                            cmd.Parameters.AddWithValue("@AdresaPSC", CurrentShoppingCart.AdresaPSC);
                            cmd.Parameters.AddWithValue("@AdresaMisto", CurrentShoppingCart.AdresaMisto);
                            cmd.Parameters.AddWithValue("@AdresaStat", CurrentShoppingCart.AdresaStat);
                            cmd.Parameters.AddWithValue("@KonPrijCislo", CurrentShoppingCart.KonPrijCislo);
                            cmd.Parameters.AddWithValue("@KonPrijGUID", CurrentShoppingCart.KonPrijGUID);
                            cmd.Parameters.AddWithValue("@KonPrijNazev", CurrentShoppingCart.KonPrijNazev);
                            cmd.Parameters.AddWithValue("@KonPrijUlice", CurrentShoppingCart.KonPrijUlice);
                            cmd.Parameters.AddWithValue("@KonPrijPSC", CurrentShoppingCart.KonPrijPSC);
                            cmd.Parameters.AddWithValue("@KonPrijMisto", CurrentShoppingCart.KonPrijMisto);
                            cmd.Parameters.AddWithValue("@KonPrijStat", CurrentShoppingCart.KonPrijStat);
                            cmd.Parameters.AddWithValue("@AdresaEmail", CurrentShoppingCart.AdresaEmail);
                            cmd.Parameters.AddWithValue("@AdresaTelefon", CurrentShoppingCart.AdresaTelefon);
                            cmd.Parameters.AddWithValue("@AdresaICO", CurrentShoppingCart.AdresaICO);
                            cmd.Parameters.AddWithValue("@AdresaDIC", CurrentShoppingCart.AdresaDIC);
                            cmd.Parameters.AddWithValue("@KonPrijICO", CurrentShoppingCart.KonPrijICO);
                            cmd.Parameters.AddWithValue("@KonPrijDIC", CurrentShoppingCart.KonPrijDIC);
                            cmd.Parameters.AddWithValue("@AdresaSleva", CurrentShoppingCart.AdresaSleva);
                            cmd.Parameters.AddWithValue("@AdresaCeny", CurrentShoppingCart.AdresaCeny);
                            cmd.Parameters.AddWithValue("@CelkemBDPH", CurrentShoppingCart.CelkemBDPH);
                            cmd.Parameters.AddWithValue("@CelkemSDPH", CurrentShoppingCart.CelkemSDPH);
                            cmd.Parameters.AddWithValue("@Poznamka", CurrentShoppingCart.Poznamka);
                            cmd.Parameters.AddWithValue("@LastChangeDateTime", CurrentShoppingCart.LastChangeDateTime);
                            cmd.Parameters.AddWithValue("@Stredisko", CurrentShoppingCart.Stredisko);
                            cmd.Parameters.AddWithValue("@Zakazka", CurrentShoppingCart.Zakazka);
                            cmd.Parameters.AddWithValue("@Cinnost", CurrentShoppingCart.Cinnost);
                            // The search column is derived from AdresaNazev at write time instead
                            // of being taken from the object, so the two always correspond in the
                            // stored row.
                            cmd.Parameters.AddWithValue("@AdresaNazev_Lower", BaseApplication.GetNormalizeStringForFind(CurrentShoppingCart.AdresaNazev));
                            cmd.Parameters.AddWithValue("@MoneyTypOP", CurrentShoppingCart.MoneyTypOP);
                            cmd.Parameters.AddWithValue("@VarSymbol", CurrentShoppingCart.VarSymbol);
                            cmd.Parameters.AddWithValue("@SazbyDPHText", CurrentShoppingCart.SazbyDPHText);
                            cmd.Parameters.AddWithValue("@Sleva", CurrentShoppingCart.Sleva);
                            cmd.Parameters.AddWithValue("@ZpusobPlatby", CurrentShoppingCart.ZpusobPlatby);
                            cmd.Parameters.AddWithValue("@PridatMoneyKonPrij", CurrentShoppingCart.PridatMoneyKonPrij);
                            cmd.Parameters.AddWithValue("@KonPrijEmail", CurrentShoppingCart.KonPrijEmail);
                            cmd.Parameters.AddWithValue("@KonPrijTelefon", CurrentShoppingCart.KonPrijTelefon);
                            await cmd.ExecuteNonQueryAsync();
                        }

                        // last_insert_rowid is tracked per connection, so this must run on the
                        // same AgendaConnection directly after the INSERT to return the new cart's
                        // ID.
                        using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                        {
                            cmd.CommandText = "SELECT last_insert_rowid()";
                            var id = await cmd.ExecuteScalarAsync();
                            if (id != null)
                            {
                                Id = Convert.ToInt32(id.ToString());
                            }
                        }
                    }
                }
                else
                {
                    Id = KosikID;
                }

                // Both paths meet here. The header is always re-read from the table, so a newly
                // inserted cart is loaded with the values exactly as SQLite stored them.
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM Kosik WHERE ID = @ID";
                    cmd.Parameters.AddWithValue("@ID", Id);
                    // The typed getters throw on NULL or mismatched column values. Such an
                    // exception lands in the catch below and Load returns false with a message.
                    SqliteDataReader dr = await cmd.ExecuteReaderAsync();
                    if (dr.HasRows)
                    {
                        // ID is the lookup key, so at most one row is expected; if several came
                        // back, the last row's values would remain.
                        while (dr.Read())
                        {
                            CurrentShoppingCart.ID = dr.GetInt32("ID");
                            CurrentShoppingCart.Stav = dr.GetInt32("Stav");
                            CurrentShoppingCart.MoneyDoklad = dr.GetString("MoneyDoklad");
                            CurrentShoppingCart.MoneyIdentifikator = dr.GetString("MoneyIdentifikator");
                            CurrentShoppingCart.MoneyCislo = dr.GetInt32("MoneyCislo");
                            CurrentShoppingCart.MoneyYear = dr.GetInt32("MoneyYear");
                            CurrentShoppingCart.PridatMoneyAdresu = dr.GetBoolean("PridatMoneyAdresu");
                            CurrentShoppingCart.AktualizovatMoneyAdresu = dr.GetBoolean("AktualizovatMoneyAdresu");
                            CurrentShoppingCart.AdresaCislo = dr.GetInt32("AdresaCislo");
                            CurrentShoppingCart.AdresaGUID = dr.GetString("AdresaGUID");
                            CurrentShoppingCart.AdresaNazev = dr.GetString("AdresaNazev");
                            CurrentShoppingCart.AdresaUlice = dr.GetString("AdresaUlice");
                            CurrentShoppingCart.AdresaPSC = dr.GetString("AdresaPSC");
                            CurrentShoppingCart.AdresaMisto = dr.GetString("AdresaMisto");
                            CurrentShoppingCart.AdresaStat = dr.GetString("AdresaStat");
                            CurrentShoppingCart.KonPrijCislo = dr.GetInt32("KonPrijCislo");
                            CurrentShoppingCart.KonPrijGUID = dr.GetString("KonPrijGUID");
                            CurrentShoppingCart.KonPrijNazev = dr.GetString("KonPrijNazev");
                            CurrentShoppingCart.KonPrijUlice = dr.GetString("KonPrijUlice");
                            CurrentShoppingCart.KonPrijPSC = dr.GetString("KonPrijPSC");
                            CurrentShoppingCart.KonPrijMisto = dr.GetString("KonPrijMisto");
                            CurrentShoppingCart.KonPrijStat = dr.GetString("KonPrijStat");
                            CurrentShoppingCart.AdresaEmail = dr.GetString("AdresaEmail");
                            CurrentShoppingCart.AdresaTelefon = dr.GetString("AdresaTelefon");
                            CurrentShoppingCart.AdresaICO = dr.GetString("AdresaICO");
                            CurrentShoppingCart.AdresaDIC = dr.GetString("AdresaDIC");
                            CurrentShoppingCart.KonPrijICO = dr.GetString("KonPrijICO");
                            CurrentShoppingCart.KonPrijDIC = dr.GetString("KonPrijDIC");
                            CurrentShoppingCart.AdresaSleva = dr.GetDecimal("AdresaSleva");
                            CurrentShoppingCart.AdresaCeny = dr.GetString("AdresaCeny");
                            CurrentShoppingCart.CelkemBDPH = dr.GetDecimal("CelkemBDPH");
                            CurrentShoppingCart.CelkemSDPH = dr.GetDecimal("CelkemSDPH");
                            CurrentShoppingCart.Poznamka = dr.GetString("Poznamka");
                            CurrentShoppingCart.LastChangeDateTime = dr.GetDateTime("LastChangeDateTime");
                            CurrentShoppingCart.Stredisko = dr.GetString("Stredisko");
                            CurrentShoppingCart.Zakazka = dr.GetString("Zakazka");
                            CurrentShoppingCart.Cinnost = dr.GetString("Cinnost");
                            CurrentShoppingCart.AdresaNazev_Lower = dr.GetString("AdresaNazev_Lower");
                            CurrentShoppingCart.MoneyTypOP = dr.GetString("MoneyTypOP");
                            CurrentShoppingCart.VarSymbol = dr.GetString("VarSymbol");
                            CurrentShoppingCart.SazbyDPHText = dr.GetString("SazbyDPHText");
                            CurrentShoppingCart.Sleva = dr.GetDecimal("Sleva");
                            CurrentShoppingCart.ZpusobPlatby = dr.GetString("ZpusobPlatby");
                            CurrentShoppingCart.PridatMoneyKonPrij = dr.GetBoolean("PridatMoneyKonPrij");
                            CurrentShoppingCart.KonPrijEmail = dr.GetString("KonPrijEmail");
                            CurrentShoppingCart.KonPrijTelefon = dr.GetString("KonPrijTelefon");
                        }
                    }
                    else
                    {
                        // This is reached only when nothing matched, for example an explicit
                        // KosikID with no row.
                        ErrorMessage = string.Format("Košík ID {0} nebyl nalezen.", Id);
                        return Result;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při načítání košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            //vygenerovat VS
            if ((KosikID == 0) && string.IsNullOrEmpty(CurrentShoppingCart.VarSymbol))
            {
                // The variable symbol is generated only on the draft-cart path and only while the
                // row has no symbol, so a reused draft keeps its number. Settings come from the
                // section "agenda_" plus the last agenda ID. A missing template defaults to empty,
                // which produces an empty symbol.
                var settings = new SimpleSettings(BaseApplication.LoginInfo.OtherSettings, false);
                var sablona = settings.ReadString("agenda_" + BaseApplication.LoginInfo.LastAgendaID, "KosikVSTemplate", string.Empty);
                // %RR% becomes the last two digits of the four-digit current year, and %RRRR%
                // becomes the whole year.
                sablona = sablona.Replace("%RR%", DateTime.Now.Year.ToString().Substring(2, 2));
                sablona = sablona.Replace("%RRRR%", DateTime.Now.Year.ToString());
                // The counter is drawn, and therefore incremented in KosikSettings, only when the
                // template contains %C%, so templates without it never consume a number. For
                // example, "%RR%%C%" with 4 places and counter 7 yields the two year digits
                // followed by "0007".
                if (sablona.Contains("%C%"))
                {
                    var vsStart = sablona;
                    var citac = await GetKosikVSCitac(settings.ReadInteger("agenda_" + BaseApplication.LoginInfo.LastAgendaID, "KosikVSPocetMist", 0), settings.ReadBool("agenda_" + BaseApplication.LoginInfo.LastAgendaID, "KosikVSNulovatRokCitac", false));
                    sablona = vsStart.Replace("%C%", citac);
                }
                // The symbol is capped at 10 characters. "%RRRR%%C%" with 6 places fills exactly
                // 10, while a longer result loses its rightmost characters, including counter
                // digits.
                if (sablona.Length > 10)
                {
                    sablona = sablona.Substring(0, 10);
                }
                CurrentShoppingCart.VarSymbol = sablona;

                settings.Close();
                settings = null;

                // The generated symbol is stored at once. Save's Boolean result does not affect
                // what Load returns; a failure there only shows up in ErrorMessage.
                await Save();
            }

            //položky
            if (LoadItems)
            {
                // Items are read after the optional Save, using the final cart ID. A failure here
                // makes Load return false even though CurrentShoppingCart is already filled.
                if (!await this.LoadItems())
                {
                    return Result;
                }
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Writes every header field of CurrentShoppingCart to the row with its ID. The
        /// affected-row count is not examined, so an ID matching no row changes nothing and still
        /// returns true. The item methods call this after each summation so that the stored totals
        /// follow the items.
        /// </summary>
        public async Task<bool> Save()
        {
            var Result = false;

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "UPDATE Kosik SET Stav = @Stav, MoneyDoklad = @MoneyDoklad, MoneyIdentifikator = @MoneyIdentifikator, MoneyCislo = @MoneyCislo, MoneyYear = @MoneyYear, PridatMoneyAdresu = @PridatMoneyAdresu, AktualizovatMoneyAdresu = @AktualizovatMoneyAdresu, AdresaCislo = @AdresaCislo, AdresaGUID = @AdresaGUID, AdresaNazev = @AdresaNazev, AdresaUlice = @AdresaUlice, AdresaPSC = @AdresaPSC, AdresaMisto = @AdresaMisto, AdresaStat = @AdresaStat, KonPrijCislo = @KonPrijCislo, KonPrijGUID = @KonPrijGUID, KonPrijNazev = @KonPrijNazev, KonPrijUlice = @KonPrijUlice, KonPrijPSC = @KonPrijPSC, KonPrijMisto = @KonPrijMisto, KonPrijStat = @KonPrijStat, AdresaEmail = @AdresaEmail, AdresaTelefon = @AdresaTelefon, AdresaICO = @AdresaICO, AdresaDIC = @AdresaDIC, KonPrijICO = @KonPrijICO, KonPrijDIC = @KonPrijDIC, AdresaSleva = @AdresaSleva, AdresaCeny = @AdresaCeny, CelkemBDPH = @CelkemBDPH, CelkemSDPH = @CelkemSDPH, Poznamka = @Poznamka, LastChangeDateTime = @LastChangeDateTime, Stredisko = @Stredisko, Zakazka = @Zakazka, Cinnost = @Cinnost, AdresaNazev_Lower = @AdresaNazev_Lower, MoneyTypOP = @MoneyTypOP, VarSymbol = @VarSymbol, SazbyDPHText = @SazbyDPHText, Sleva = @Sleva, ZpusobPlatby = @ZpusobPlatby, PridatMoneyKonPrij = @PridatMoneyKonPrij, KonPrijEmail = @KonPrijEmail, KonPrijTelefon = @KonPrijTelefon WHERE ID = @ID";
                    cmd.Parameters.AddWithValue("@Stav", CurrentShoppingCart.Stav);
                    cmd.Parameters.AddWithValue("@MoneyDoklad", CurrentShoppingCart.MoneyDoklad);
                    cmd.Parameters.AddWithValue("@MoneyIdentifikator", CurrentShoppingCart.MoneyIdentifikator);
                    cmd.Parameters.AddWithValue("@MoneyCislo", CurrentShoppingCart.MoneyCislo);
                    cmd.Parameters.AddWithValue("@MoneyYear", CurrentShoppingCart.MoneyYear);
                    cmd.Parameters.AddWithValue("@PridatMoneyAdresu", CurrentShoppingCart.PridatMoneyAdresu);
                    cmd.Parameters.AddWithValue("@AktualizovatMoneyAdresu", CurrentShoppingCart.AktualizovatMoneyAdresu);
                    cmd.Parameters.AddWithValue("@AdresaCislo", CurrentShoppingCart.AdresaCislo);
                    cmd.Parameters.AddWithValue("@AdresaGUID", CurrentShoppingCart.AdresaGUID);
                    cmd.Parameters.AddWithValue("@AdresaNazev", CurrentShoppingCart.AdresaNazev);
                    cmd.Parameters.AddWithValue("@AdresaUlice", CurrentShoppingCart.AdresaUlice);
                    cmd.Parameters.AddWithValue("@AdresaPSC", CurrentShoppingCart.AdresaPSC);
                    cmd.Parameters.AddWithValue("@AdresaMisto", CurrentShoppingCart.AdresaMisto);
                    cmd.Parameters.AddWithValue("@AdresaStat", CurrentShoppingCart.AdresaStat);
                    cmd.Parameters.AddWithValue("@KonPrijCislo", CurrentShoppingCart.KonPrijCislo);
                    cmd.Parameters.AddWithValue("@KonPrijGUID", CurrentShoppingCart.KonPrijGUID);
                    cmd.Parameters.AddWithValue("@KonPrijNazev", CurrentShoppingCart.KonPrijNazev);
                    cmd.Parameters.AddWithValue("@KonPrijUlice", CurrentShoppingCart.KonPrijUlice);
                    cmd.Parameters.AddWithValue("@KonPrijPSC", CurrentShoppingCart.KonPrijPSC);
                    cmd.Parameters.AddWithValue("@KonPrijMisto", CurrentShoppingCart.KonPrijMisto);
                    cmd.Parameters.AddWithValue("@KonPrijStat", CurrentShoppingCart.KonPrijStat);
                    cmd.Parameters.AddWithValue("@AdresaEmail", CurrentShoppingCart.AdresaEmail);
                    cmd.Parameters.AddWithValue("@AdresaTelefon", CurrentShoppingCart.AdresaTelefon);
                    cmd.Parameters.AddWithValue("@AdresaICO", CurrentShoppingCart.AdresaICO);
                    cmd.Parameters.AddWithValue("@AdresaDIC", CurrentShoppingCart.AdresaDIC);
                    cmd.Parameters.AddWithValue("@KonPrijICO", CurrentShoppingCart.KonPrijICO);
                    cmd.Parameters.AddWithValue("@KonPrijDIC", CurrentShoppingCart.KonPrijDIC);
                    cmd.Parameters.AddWithValue("@AdresaSleva", CurrentShoppingCart.AdresaSleva);
                    cmd.Parameters.AddWithValue("@AdresaCeny", CurrentShoppingCart.AdresaCeny);
                    cmd.Parameters.AddWithValue("@CelkemBDPH", CurrentShoppingCart.CelkemBDPH);
                    cmd.Parameters.AddWithValue("@CelkemSDPH", CurrentShoppingCart.CelkemSDPH);
                    cmd.Parameters.AddWithValue("@Poznamka", CurrentShoppingCart.Poznamka);
                    cmd.Parameters.AddWithValue("@LastChangeDateTime", CurrentShoppingCart.LastChangeDateTime);
                    cmd.Parameters.AddWithValue("@Stredisko", CurrentShoppingCart.Stredisko);
                    cmd.Parameters.AddWithValue("@Zakazka", CurrentShoppingCart.Zakazka);
                    cmd.Parameters.AddWithValue("@Cinnost", CurrentShoppingCart.Cinnost);
                    // This is recomputed on every save, so a changed address name also refreshes
                    // its lowercase search column.
                    cmd.Parameters.AddWithValue("@AdresaNazev_Lower", BaseApplication.GetNormalizeStringForFind(CurrentShoppingCart.AdresaNazev));
                    cmd.Parameters.AddWithValue("@MoneyTypOP", CurrentShoppingCart.MoneyTypOP);
                    cmd.Parameters.AddWithValue("@VarSymbol", CurrentShoppingCart.VarSymbol);
                    cmd.Parameters.AddWithValue("@SazbyDPHText", CurrentShoppingCart.SazbyDPHText);
                    cmd.Parameters.AddWithValue("@Sleva", CurrentShoppingCart.Sleva);
                    cmd.Parameters.AddWithValue("@ZpusobPlatby", CurrentShoppingCart.ZpusobPlatby);
                    cmd.Parameters.AddWithValue("@PridatMoneyKonPrij", CurrentShoppingCart.PridatMoneyKonPrij);
                    cmd.Parameters.AddWithValue("@KonPrijEmail", CurrentShoppingCart.KonPrijEmail);
                    cmd.Parameters.AddWithValue("@KonPrijTelefon", CurrentShoppingCart.KonPrijTelefon);
                    // ID is only the WHERE key; it is never itself updated.
                    cmd.Parameters.AddWithValue("@ID", CurrentShoppingCart.ID);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při ukládání košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Removes the items before the header, so no KosikPolozky rows are left pointing at a
        /// missing ParentID. Each step has its own catch, so ErrorMessage tells which step failed;
        /// if deleting items fails, the header stays. CurrentShoppingCart keeps its values
        /// afterwards.
        /// </summary>
        public async Task<bool> Delete()
        {
            var Result = false;

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM KosikPolozky WHERE ParentID = @ParentID";
                    cmd.Parameters.AddWithValue("@ParentID", CurrentShoppingCart.ID);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při mazání položek košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM Kosik WHERE ID = @ID";
                    cmd.Parameters.AddWithValue("@ID", CurrentShoppingCart.ID);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při mazání hlavičky košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Empties the cart but keeps its identity. Only ID and VarSymbol survive; every other
        /// header field, including the address and MoneyIdentifikator, returns to its default, and
        /// Save then writes those defaults over the stored row.
        /// </summary>
        public async Task<bool> Clear()
        {
            var Result = false;

            // ID and VarSymbol must be captured before MakeNewCurrentShoppingCart runs, because it
            // replaces the whole object.
            var id = CurrentShoppingCart.ID;
            var vs = CurrentShoppingCart.VarSymbol;

            MakeNewCurrentShoppingCart();

            CurrentShoppingCart.ID = id;
            CurrentShoppingCart.VarSymbol = vs;

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM KosikPolozky WHERE ParentID = @ParentID";
                    cmd.Parameters.AddWithValue("@ParentID", id);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při mazání položek košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            // The timestamp is set before the summation and Save, so the saved header records when
            // the change happened.
            CurrentShoppingCart.LastChangeDateTime = DateTime.Now;

            // With no items left, MakeSummation sets both totals and Sleva to 0 and SazbyDPHText
            // to empty, and Save then stores those values.
            if (!await MakeSummation())
            {
                return Result;
            }
            if (!await Save())
            {
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Deletes the row by the item's own ID. ParentID is not part of the condition, so a
        /// matching row is removed whichever cart it belongs to. Totals are then rebuilt and saved
        /// in the same order as in AddNewOrUpdateItem.
        /// </summary>
        public async Task<bool> DeleteItem(ShoppingCartItem CurrentItem)
        {
            var Result = false;

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM KosikPolozky WHERE ID = @ID";
                    cmd.Parameters.AddWithValue("@ID", CurrentItem.ID);
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při mazání položky košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            CurrentShoppingCart.LastChangeDateTime = DateTime.Now;

            if (!await MakeSummation())
            {
                return Result;
            }
            if (!await Save())
            {
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// AddNew selects INSERT or an UPDATE by item ID over the same set of columns. After the
        /// write, MakeSummation reloads Items and recomputes the totals, then Save stores the
        /// header. The method returns false at the first step that fails.
        /// </summary>
        public async Task<bool> AddNewOrUpdateItem(ShoppingCartItem CurrentItem, bool AddNew)
        {
            var Result = false;

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (AddNew)
                    {
                        cmd.CommandText = "INSERT INTO KosikPolozky (ParentID, Popis, Katalog, PLU, Zkratka, CarovyKod, Poznamka, CisloKmKarty, CisloSkladu, GUIDSkladu, GUIDKmKarty, PocetMJ, TextMJ, CenaMJ, SazbaDPH, TypCeny, Sleva, Stredisko, Zakazka, Cinnost, HladinaZkratka, ZakladSlevy, PocetDesMist) VALUES (@ParentID, @Popis, @Katalog, @PLU, @Zkratka, @CarovyKod, @Poznamka, @CisloKmKarty, @CisloSkladu, @GUIDSkladu, @GUIDKmKarty, @PocetMJ, @TextMJ, @CenaMJ, @SazbaDPH, @TypCeny, @Sleva, @Stredisko, @Zakazka, @Cinnost, @HladinaZkratka, @ZakladSlevy, @PocetDesMist)";
                    }
                    else
                    {
                        cmd.CommandText = "UPDATE KosikPolozky SET ParentID = @ParentID, Popis = @Popis, Katalog = @Katalog, PLU = @PLU, Zkratka = @Zkratka, CarovyKod = @CarovyKod, Poznamka = @Poznamka, CisloKmKarty = @CisloKmKarty, CisloSkladu = @CisloSkladu, GUIDSkladu = @GUIDSkladu, GUIDKmKarty = @GUIDKmKarty, PocetMJ = @PocetMJ, TextMJ = @TextMJ, CenaMJ = @CenaMJ, SazbaDPH = @SazbaDPH, TypCeny = @TypCeny, Sleva = @Sleva, Stredisko = @Stredisko, Zakazka = @Zakazka, Cinnost = @Cinnost, HladinaZkratka = @HladinaZkratka, ZakladSlevy = @ZakladSlevy, PocetDesMist = @PocetDesMist WHERE ID = @ID";
                    }
                    // ParentID always comes from CurrentShoppingCart.ID, not from the item, so an
                    // updated item is reattached to whichever cart is currently loaded.
                    cmd.Parameters.AddWithValue("@ParentID", CurrentShoppingCart.ID);
                    cmd.Parameters.AddWithValue("@Popis", CurrentItem.Popis);
                    cmd.Parameters.AddWithValue("@Katalog", CurrentItem.Katalog);
                    cmd.Parameters.AddWithValue("@PLU", CurrentItem.PLU);
                    cmd.Parameters.AddWithValue("@Zkratka", CurrentItem.Zkratka);
                    cmd.Parameters.AddWithValue("@CarovyKod", CurrentItem.CarovyKod);
                    cmd.Parameters.AddWithValue("@Poznamka", CurrentItem.Poznamka);
                    cmd.Parameters.AddWithValue("@CisloKmKarty", CurrentItem.CisloKmKarty);
                    cmd.Parameters.AddWithValue("@CisloSkladu", CurrentItem.CisloSkladu);
                    cmd.Parameters.AddWithValue("@GUIDSkladu", CurrentItem.GUIDSkladu);
                    cmd.Parameters.AddWithValue("@GUIDKmKarty", CurrentItem.GUIDKmKarty);
                    cmd.Parameters.AddWithValue("@PocetMJ", CurrentItem.PocetMJ);
                    cmd.Parameters.AddWithValue("@TextMJ", CurrentItem.TextMJ);
                    cmd.Parameters.AddWithValue("@CenaMJ", CurrentItem.CenaMJ);
                    cmd.Parameters.AddWithValue("@SazbaDPH", CurrentItem.SazbaDPH);
                    cmd.Parameters.AddWithValue("@TypCeny", CurrentItem.TypCeny);
                    cmd.Parameters.AddWithValue("@Sleva", CurrentItem.Sleva);
                    cmd.Parameters.AddWithValue("@Stredisko", CurrentItem.Stredisko);
                    cmd.Parameters.AddWithValue("@Zakazka", CurrentItem.Zakazka);
                    cmd.Parameters.AddWithValue("@Cinnost", CurrentItem.Cinnost);
                    cmd.Parameters.AddWithValue("@HladinaZkratka", CurrentItem.HladinaZkratka);
                    cmd.Parameters.AddWithValue("@ZakladSlevy", CurrentItem.ZakladSlevy);
                    cmd.Parameters.AddWithValue("@PocetDesMist", CurrentItem.PocetDesMist);
                    // @ID is bound only for the UPDATE. On INSERT, SQLite assigns the key and it
                    // is not read back into CurrentItem.
                    if (!AddNew)
                    {
                        cmd.Parameters.AddWithValue("@ID", CurrentItem.ID);
                    }
                    await cmd.ExecuteNonQueryAsync();
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při ukládání položky košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            // Any item change counts as a change of the cart, so the header timestamp is refreshed
            // before the header is saved.
            CurrentShoppingCart.LastChangeDateTime = DateTime.Now;

            if (!await MakeSummation())
            {
                return Result;
            }
            if (!await Save())
            {
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Rebuilds the header figures from the stored items: net total CelkemBDPH, gross total
        /// CelkemSDPH, Sleva as the plain average of item discounts, and SazbyDPHText naming each
        /// distinct VAT rate. Items are reloaded first, so edits made only to objects in Items are
        /// ignored. Nothing is saved here; callers follow this with Save.
        /// </summary>
        public async Task<bool> MakeSummation()
        {
            var Result = false;

            if (!await LoadItems())
            {
                return Result;
            }

            // Totals, text and discount are reset before the loop, so earlier values never mix
            // into the new sums.
            CurrentShoppingCart.CelkemBDPH = 0;
            CurrentShoppingCart.CelkemSDPH = 0;

            // Only the keys matter here: each distinct rate is added once.
            Dictionary<decimal, int> seznamSazebDPH = new Dictionary<decimal, int>();
            CurrentShoppingCart.SazbyDPHText = string.Empty;
            CurrentShoppingCart.Sleva = 0;

            // This stays true only while every item is of price type JenZaklad or of a type no
            // case handles. Any BezDPH or SDPH item clears it, which decides the " PDP" suffix
            // below.
            bool bVsechnyStejne = true;
            decimal s = 0;

            foreach (var item in Items)
            {
                decimal bDPH = 0;
                decimal sDPH = 0;

                // Each line total is rounded to 2 decimals, midpoint away from zero, before it is
                // added, so the cart totals are sums of rounded lines. For example, CenaMJ 1.005
                // and PocetMJ 3 give 3.015, which rounds to 3.02. A TypCeny matching no case adds
                // 0 to both totals.
                switch ((MoneyTypCeny)item.TypCeny)
                {
                    // JenZaklad applies no VAT: the gross line equals the net line.
                    case MoneyTypCeny.JenZaklad:
                        {
                            var c = item.CenaMJ;
                            var cDPH = item.CenaMJ;

                            bDPH = Math.Round((c * item.PocetMJ), 2, MidpointRounding.AwayFromZero);
                            sDPH = bDPH;
                        }
                        break;
                    // For a net price, the rounded net line is grossed up by the item's rate
                    // through the helper, to 2 places.
                    case MoneyTypCeny.BezDPH:
                        {
                            var c = item.CenaMJ;
                            var cDPH = BaseApplication.CalculateCenaSDPHFromCenaBDPH(item.CenaMJ, item.SazbaDPH, 4);

                            bDPH = Math.Round((c * item.PocetMJ), 2, MidpointRounding.AwayFromZero);
                            sDPH = BaseApplication.CalculateCenaSDPHFromCenaBDPH(bDPH, item.SazbaDPH, 2);

                            bVsechnyStejne = false;
                        }
                        break;
                    // For a gross price the order is reversed: the rounded gross line comes first,
                    // and the net line is derived from it at 2 places.
                    case MoneyTypCeny.SDPH:
                        {
                            var c = BaseApplication.CalculateCenaBDPHFromCenaSDPH(item.CenaMJ, item.SazbaDPH, 4);
                            var cDPH = item.CenaMJ;

                            sDPH = Math.Round((cDPH * item.PocetMJ), 2, MidpointRounding.AwayFromZero);
                            bDPH = BaseApplication.CalculateCenaBDPHFromCenaSDPH(sDPH, item.SazbaDPH, 2);

                            bVsechnyStejne = false;
                        }
                        break;
                }

                CurrentShoppingCart.CelkemBDPH += bDPH;
                CurrentShoppingCart.CelkemSDPH += sDPH;

                // Discounts are summed without weighting, so quantity and price do not affect the
                // average. For example, items with discounts 10 and 0 give the cart a Sleva of 5.
                s += item.Sleva;

                if (!seznamSazebDPH.ContainsKey(item.SazbaDPH))
                {
                    seznamSazebDPH.Add(item.SazbaDPH, 0);
                }
            }

            // This guards the division; an empty cart keeps Sleva at 0.
            if (Items.Count != 0)
            {
                CurrentShoppingCart.Sleva = s / Items.Count;
            }

            // Rates are joined with single spaces and formatted by "N0", which rounds away the
            // decimals in the current culture's format. So rate 21 becomes "21%", and rates 21 and
            // 12 give "21% 12%".
            foreach (var kvp in seznamSazebDPH)
            {
                if (!string.IsNullOrEmpty(CurrentShoppingCart.SazbyDPHText))
                {
                    CurrentShoppingCart.SazbyDPHText += " ";
                }
                CurrentShoppingCart.SazbyDPHText += string.Format("{0}%", kvp.Key.ToString("N0"));
            }
            // " PDP" is appended only when there is at least one item and every item was JenZaklad
            // or unhandled; an empty cart gets an empty string.
            if ((seznamSazebDPH.Count > 0) && bVsechnyStejne)
            {
                CurrentShoppingCart.SazbyDPHText += " PDP";
            }
            // The text is capped at 30 characters, so a long list of rates can lose its end,
            // including the suffix.
            if (CurrentShoppingCart.SazbyDPHText.Length > 30)
            {
                CurrentShoppingCart.SazbyDPHText = CurrentShoppingCart.SazbyDPHText.Substring(0, 30);
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Gives every item of the cart one VAT rate and one price type. Each item is written
        /// through AddNewOrUpdateItem, which itself re-sums and saves, so the header is recomputed
        /// once per item and once more at the end.
        /// </summary>
        public async Task<bool> SetNewSazbaDPH(decimal Sazba, MoneyTypCeny TypCeny)
        {
            var Result = false;

            if (!await LoadItems())
            {
                return Result;
            }

            // The loop walks the list present when it started. The reload inside
            // AddNewOrUpdateItem assigns a new list to Items instead of changing this one, so the
            // enumeration continues undisturbed. The loop stops at the first failed update, and
            // earlier items stay changed.
            foreach (var item in Items)
            {
                item.SazbaDPH = Sazba;
                item.TypCeny = (int)TypCeny;
                if (!await AddNewOrUpdateItem(item, false))
                {
                    return Result;
                }
            }

            if (!await MakeSummation())
            {
                return Result;
            }
            if (!await Save())
            {
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Sets one discount on every item and reprices each item from its ZakladSlevy rather than
        /// from its current price, so repeated calls do not compound. The discount is first rounded
        /// to 2 places, for example 12.345 becomes 12.35.
        /// </summary>
        public async Task<bool> SetNewSleva(decimal Sleva)
        {
            var Result = false;

            Sleva = Math.Round(Sleva, 2, MidpointRounding.AwayFromZero);

            if (!await LoadItems())
            {
                return Result;
            }

            // As in SetNewSazbaDPH, each update re-sums and saves the header, and the first
            // failure stops the loop with earlier items already changed.
            foreach (var item in Items)
            {
                item.CenaMJ = BaseApplication.CalculateCenaFromSleva(item.ZakladSlevy, Sleva, 4);
                item.Sleva = Sleva;
                if (!await AddNewOrUpdateItem(item, false))
                {
                    return Result;
                }
            }

            if (!await MakeSummation())
            {
                return Result;
            }
            if (!await Save())
            {
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Replaces Items with the KosikPolozky rows whose ParentID is the current cart's ID. The
        /// new list is assigned before the query runs, so after a failure Items is empty or partial
        /// rather than its previous contents. With no ORDER BY, rows come in whatever order SQLite
        /// returns them.
        /// </summary>
        public async Task<bool> LoadItems()
        {
            var Result = false;

            Items = new List<ShoppingCartItem>();

            try
            {
                using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM KosikPolozky WHERE ParentID = @ParentID";
                    cmd.Parameters.AddWithValue("@ParentID", CurrentShoppingCart.ID);
                    SqliteDataReader dr = await cmd.ExecuteReaderAsync();
                    while (dr.Read())
                    {
                        var shoppinCartItem = new ShoppingCartItem();
                        shoppinCartItem.ID = dr.GetInt32("ID");
                        shoppinCartItem.ParentID = dr.GetInt32("ParentID");
                        shoppinCartItem.Popis = dr.GetString("Popis");
                        shoppinCartItem.Katalog = dr.GetString("Katalog");
                        shoppinCartItem.PLU = dr.GetString("PLU");
                        shoppinCartItem.Zkratka = dr.GetString("Zkratka");
                        shoppinCartItem.CarovyKod = dr.GetString("CarovyKod");
                        shoppinCartItem.Poznamka = dr.GetString("Poznamka");
                        shoppinCartItem.CisloKmKarty = dr.GetInt32("CisloKmKarty");
                        shoppinCartItem.CisloSkladu = dr.GetInt32("CisloSkladu");
                        shoppinCartItem.GUIDSkladu = dr.GetString("GUIDSkladu");
                        shoppinCartItem.GUIDKmKarty = dr.GetString("GUIDKmKarty");
                        shoppinCartItem.PocetMJ = dr.GetDecimal("PocetMJ");
                        shoppinCartItem.TextMJ = dr.GetString("TextMJ");
                        shoppinCartItem.CenaMJ = dr.GetDecimal("CenaMJ");
                        shoppinCartItem.SazbaDPH = dr.GetDecimal("SazbaDPH");
                        shoppinCartItem.TypCeny = dr.GetInt32("TypCeny");
                        shoppinCartItem.Sleva = dr.GetDecimal("Sleva");
                        shoppinCartItem.Stredisko = dr.GetString("Stredisko");
                        shoppinCartItem.Zakazka = dr.GetString("Zakazka");
                        shoppinCartItem.Cinnost = dr.GetString("Cinnost");
                        shoppinCartItem.HladinaZkratka = dr.GetString("HladinaZkratka");
                        shoppinCartItem.ZakladSlevy = dr.GetDecimal("ZakladSlevy");
                        shoppinCartItem.PocetDesMist = dr.GetInt32("PocetDesMist");
                        Items.Add(shoppinCartItem);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorMessage = string.Format("Při načítání položek košíku došlo k chybě. {0}", e.Message);
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Reprices every item from the price levels of its warehouse and card. The level with an
        /// empty abbreviation is the default, the address's own levels can override it, the address
        /// discount is then applied, and each item is saved. Setting BaseApplication.CancelFlag
        /// ends the loop, but the items already processed are still summed and the header saved.
        /// </summary>
        public async Task<bool> RecalculatePrices()
        {
            var Result = false;

            if (!await LoadItems())
            {
                return Result;
            }

            foreach (var item in Items)
            {
                if (BaseApplication.CancelFlag)
                {
                    break;
                }

                // A new helper loads the levels for each item. A load failure copies its message
                // and returns, leaving earlier items already saved.
                CenovaHladinaHelper helper = new CenovaHladinaHelper();
                if (!await helper.LoadCenoveHladiny(item.CisloSkladu, item.CisloKmKarty))
                {
                    ErrorMessage = helper.ErrorMessage;
                    return Result;
                }

                //provedeme výpočet
                var ch = helper.CenoveHladiny.Find(x => x.Zkratka == string.Empty);
                // TypCeny is set to 4 when the level price includes VAT and to 0 otherwise;
                // MakeSummation later casts these codes to MoneyTypCeny.
                item.CenaMJ = ch.CenaVcetneDPH ? ch.CenaSDPH : ch.CenaBDPH;
                item.ZakladSlevy = item.CenaMJ;
                item.HladinaZkratka = ch.Zkratka;
                item.TypCeny = ch.CenaVcetneDPH ? 4 : 0;
                // The address discount replaces whatever discount the item had before.
                item.Sleva = CurrentShoppingCart.AdresaSleva;

                // AdresaCeny is a semicolon-separated list of level abbreviations tried in order,
                // and empty entries such as one after a trailing ';' are skipped. The first listed
                // level that exists for the item and has an empty Mena wins, and the loop stops
                // there. For example, with "VO;B", VO is used if it qualifies, otherwise B,
                // otherwise the default level stays.
                var cenyAdresa = CurrentShoppingCart.AdresaCeny.Split(';');//seznam zkratek hladin
                foreach (var adresaHladina in cenyAdresa)
                {
                    if (!string.IsNullOrEmpty(adresaHladina))
                    {
                        var adresaCenovaHladina = helper.CenoveHladiny.Find(x => x.Zkratka == adresaHladina);//najdu cenovku pro adresaHladina

                        //provedu výpočet
                        if (adresaCenovaHladina != null && string.IsNullOrEmpty(adresaCenovaHladina.Mena))//pouze pokud je mena ""
                        {
                            // ZakladSlevy is reset together with CenaMJ, so the discount step
                            // below starts from the chosen level's undiscounted price.
                            item.CenaMJ = adresaCenovaHladina.CenaVcetneDPH ? adresaCenovaHladina.CenaSDPH : adresaCenovaHladina.CenaBDPH;
                            item.ZakladSlevy = item.CenaMJ;
                            item.HladinaZkratka = adresaHladina;
                            item.TypCeny = adresaCenovaHladina.CenaVcetneDPH ? 4 : 0;
                            break;
                        }
                    }
                }

                //sleva
                if (item.Sleva != 0)
                {
                    // The discounted price is computed from ZakladSlevy at 4 decimals. A zero
                    // discount leaves the level price unchanged.
                    item.CenaMJ = BaseApplication.CalculateCenaFromSleva(item.ZakladSlevy, item.Sleva, 4);
                }

                //uložení
                if (!await AddNewOrUpdateItem(item, false))
                {
                    // Saving each item also re-sums and saves the header. A failure stops the
                    // loop, and the items before it stay repriced.
                    return Result;
                }
            }

            // The final summation and Save also run after a cancel break, so the header matches
            // whatever items were repriced.
            if (!await MakeSummation())
            {
                return Result;
            }
            if (!await Save())
            {
                return Result;
            }

            Result = true;
            return Result;
        }

        /// <summary>
        /// Reports whether any cart in state Rozpracovano exists, using the same query Load uses to
        /// find the draft. There is no catch, so database exceptions reach the caller.
        /// </summary>
        public async Task<bool> IsAnyShoppingCartRozpracovano()
        {
            var Result = false;

            using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                cmd.CommandText = string.Format("SELECT ID FROM Kosik WHERE Stav = {0}", (int)ShoppingCartStavType.Rozpracovano);
                var id = await cmd.ExecuteScalarAsync();
                if (id != null)
                {
                    Result = true;
                }
            }

            return Result;
        }

        /// <summary>
        /// Sets CurrentShoppingCart to a new object with defaults: zero numbers, empty strings,
        /// PridatMoneyAdresu true, payment method "hotově" and LastChangeDateTime at
        /// DateTime.MinValue. Load inserts these values as a new row, and Clear keeps only ID and
        /// VarSymbol on top of them.
        /// </summary>
        private void MakeNewCurrentShoppingCart()
        {
            CurrentShoppingCart = new ShoppingCart();
            CurrentShoppingCart.ID = 0;
            CurrentShoppingCart.Stav = 0;
            CurrentShoppingCart.MoneyDoklad = string.Empty;
            // The identifier is "MF_" plus the local time down to hundredths of a second, so two
            // carts created within the same hundredth get the same value.
            CurrentShoppingCart.MoneyIdentifikator = string.Format("MF_{0}", DateTime.Now.ToString("yyyyMMddHHmmssff"));
            CurrentShoppingCart.MoneyCislo = 0;
            CurrentShoppingCart.MoneyYear = 0;
            CurrentShoppingCart.PridatMoneyAdresu = true;
            CurrentShoppingCart.AktualizovatMoneyAdresu = false;
            CurrentShoppingCart.AdresaCislo = 0;
            CurrentShoppingCart.AdresaGUID = new Guid().ToString();
            CurrentShoppingCart.AdresaNazev = string.Empty;
            CurrentShoppingCart.AdresaUlice = string.Empty;
            CurrentShoppingCart.AdresaPSC = string.Empty;
            CurrentShoppingCart.AdresaMisto = string.Empty;
            CurrentShoppingCart.AdresaStat = string.Empty;
            CurrentShoppingCart.KonPrijCislo = 0;
            CurrentShoppingCart.KonPrijGUID = new Guid().ToString();
            CurrentShoppingCart.KonPrijNazev = string.Empty;
            CurrentShoppingCart.KonPrijUlice = string.Empty;
            CurrentShoppingCart.KonPrijPSC = string.Empty;
            CurrentShoppingCart.KonPrijMisto = string.Empty;
            CurrentShoppingCart.KonPrijStat = string.Empty;
            CurrentShoppingCart.AdresaEmail = string.Empty;
            CurrentShoppingCart.AdresaTelefon = string.Empty;
            CurrentShoppingCart.AdresaICO = string.Empty;
            CurrentShoppingCart.AdresaDIC = string.Empty;
            CurrentShoppingCart.KonPrijICO = string.Empty;
            CurrentShoppingCart.KonPrijDIC = string.Empty;
            CurrentShoppingCart.PridatMoneyKonPrij = false;
            CurrentShoppingCart.AdresaSleva = 0;
            CurrentShoppingCart.AdresaCeny = string.Empty;
            CurrentShoppingCart.CelkemBDPH = 0;
            CurrentShoppingCart.CelkemSDPH = 0;
            CurrentShoppingCart.Poznamka = string.Empty;
            CurrentShoppingCart.LastChangeDateTime = DateTime.MinValue;
            CurrentShoppingCart.Stredisko = string.Empty;
            CurrentShoppingCart.Zakazka = string.Empty;
            CurrentShoppingCart.Cinnost = string.Empty;
            CurrentShoppingCart.AdresaNazev_Lower = string.Empty;
            CurrentShoppingCart.MoneyTypOP = string.Empty;
            CurrentShoppingCart.VarSymbol = string.Empty;
            CurrentShoppingCart.SazbyDPHText = string.Empty;
            CurrentShoppingCart.Sleva = 0;
            CurrentShoppingCart.ZpusobPlatby = "hotově";
            CurrentShoppingCart.KonPrijEmail = string.Empty;
            CurrentShoppingCart.KonPrijTelefon = string.Empty;
        }

        /// <summary>
        /// Draws the next counter value for the variable symbol and stores it in KosikSettings
        /// before returning it, so each call consumes a number even if the symbol is never saved.
        /// The value is returned as text, left-padded with zeros to PocetMist digits.
        /// </summary>
        private async Task<string> GetKosikVSCitac(int PocetMist, bool NulovatRokCitac)
        {
            var Result = string.Empty;

            int hodnotaCitace = 0;
            int rokRokCitace = 0;
            using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // If KosikSettings holds several rows, the last one read wins; with none, both
                // values start at 0.
                cmd.CommandText = "SELECT VSHodnotaCitace, VSRokCitace FROM KosikSettings";
                SqliteDataReader dr = await cmd.ExecuteReaderAsync();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        hodnotaCitace = dr.GetInt32("VSHodnotaCitace");
                        rokRokCitace = dr.GetInt32("VSRokCitace");
                    }
                }
            }

            // With NulovatRokCitac set, a stored year that differs from the current one restarts
            // the counter, so the first symbol of a new year gets 1. Without it, the stored year
            // is written back unchanged and counting continues.
            if ((rokRokCitace != DateTime.Now.Year) & NulovatRokCitac)
            {
                rokRokCitace = DateTime.Now.Year;
                hodnotaCitace = 0;
            }

            hodnotaCitace += 1;
            // The counter wraps from 99999 back to 1, so the counter itself never needs more than
            // five digits.
            if (hodnotaCitace > 99999)
            {
                hodnotaCitace = 1;
            }

            using (var cmd = BaseApplication.AgendaConnection.CreateCommand())
            {
                // With no WHERE clause, every row of KosikSettings receives the new values.
                cmd.CommandText = "UPDATE KosikSettings SET VSHodnotaCitace = @VSHodnotaCitace, VSRokCitace = @VSRokCitace";
                cmd.Parameters.AddWithValue("@VSHodnotaCitace", hodnotaCitace);
                cmd.Parameters.AddWithValue("@VSRokCitace", rokRokCitace);
                await cmd.ExecuteNonQueryAsync();
            }

            // PadLeft only widens, so a value as long as or longer than PocetMist is returned
            // unchanged. For example, 7 with 4 places gives "0007", and 12345 with 4 places gives
            // "12345". PocetMist 0 means no padding.
            if (PocetMist != 0)
            {
                if (hodnotaCitace.ToString().Length < PocetMist)
                {
                    Result = hodnotaCitace.ToString().PadLeft(PocetMist, '0');
                }
                else
                {
                    Result = hodnotaCitace.ToString();
                }
            }
            else
            {
                Result = hodnotaCitace.ToString();
            }

            return Result;
        }
    }
}
