/*
 * Lists the local rows of one controlling-value kind (Strediska, Zakazky or Cinnosti, per
 * ValueType) and returns the picked Zkratka through ResultAction, or null when closed.
 * LoadFormValues fills valueList from the matching SQLite table on the shared AgendaConnection,
 * after a first entry whose empty Zkratka means no value. UpdateClick clears UpdateFlag on every
 * row, fetches items by GraphQL through S3APIWorker or, in the demo version, from a packaged file,
 * upserts each one by Zkratka with the flag set, then reloads. The table, caption, API entity and
 * demo file each come from a separate switch on ValueType.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Data.Sqlite;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace MiniFrameS3.Components.Shared
{
    public partial class SelectControllingValue : BaseAppPage
    {
        #region "CODE"

        private string errorPanelText = string.Empty;
        /// <summary>
        /// LoadFormValues replaces this list wholesale on every load rather than appending to it.
        /// </summary>
        private List<ControllingValueList> valueList = new List<ControllingValueList>();

        [Parameter]
        public ControllingValueType ValueType { get; set; }

        [Parameter]
        public EventCallback<string> ResultAction { get; set; }

        [Parameter]
        public string ZindexValue { get; set; }

        protected override async Task OnInitializedAsync()
        {
            pageIsReady = false;

            await base.OnInitializedAsync();

            BaseApplication.DownloadDataIsProgress = true;
            StateHasChanged();

            // LoadFormValues as written either returns true or throws, so this branch only matters
            // if that changes; it leaves pageIsReady false.
            if (!await LoadFormValues())
            {
                BaseApplication.DownloadDataIsProgress = false;
                StateHasChanged();
                return;
            }

            BaseApplication.DownloadDataIsProgress = false;
            StateHasChanged();

            pageIsReady = true;
            StateHasChanged();
        }

        private void ErrorMessageClose()
        {
            BaseApplication.ErrorMessageText = string.Empty;
        }

        private async Task<bool> LoadFormValues()
        {
            valueList = new List<ControllingValueList>();

            // The first row, with ID 0 and an empty Zkratka, lets the user choose "no value".
            // Picking it sends string.Empty, which callers can tell apart from the null sent by
            // CloseClick.
            ControllingValueList ict = new ControllingValueList();
            ict.ID = 0;
            ict.Zkratka = string.Empty;

            switch (ValueType)
            {
                case ControllingValueType.Strediska:
                    ict.Nazev = "nepoužít žádné středisko (prázdná hodnota)";
                    break;
                case ControllingValueType.Zakazky:
                    ict.Nazev = "nepoužít žádnou zakázku (prázdná hodnota)";
                    break;
                case ControllingValueType.Cinnosti:
                    ict.Nazev = "nepoužít žádnou činnost (prázdná hodnota)";
                    break;
            }

            valueList.Add(ict);

            using SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand();
            // The table name is spliced in from GetTableName because SQLite parameters cannot
            // stand for identifiers. The CZECH collation must be defined on AgendaConnection,
            // otherwise SQLite rejects the query.
            cmd.CommandText = $"SELECT * FROM {GetTableName()} " +
                               "ORDER BY Zkratka COLLATE CZECH ASC";

            SqliteDataReader reader = await cmd.ExecuteReaderAsync();

            while (reader.Read())
            {
                ict = new ControllingValueList();
                // These name-based getters come from the System.Data DataReader extensions.
                ict.ID = reader.GetInt32("ID");
                ict.Zkratka = reader.GetString("Zkratka");
                ict.Nazev = reader.GetString("Nazev");

                valueList.Add(ict);
            }

            return true;
        }

        private string GetTableName()
        {
            // For a ValueType outside the three cases, this returns an empty name, and every SQL
            // statement built from it then fails to parse.
            string Result = string.Empty;

            switch (ValueType)
            {
                case ControllingValueType.Strediska:
                    Result = "Strediska";
                    break;
                case ControllingValueType.Zakazky:
                    Result = "Zakazky";
                    break;
                case ControllingValueType.Cinnosti:
                    Result = "Cinnosti";
                    break;
            }

            return Result;
        }

        private string GetCaption()
        {
            string Result = string.Empty;

            switch (ValueType)
            {
                case ControllingValueType.Strediska:
                    Result = "Výběr střediska";
                    break;
                case ControllingValueType.Zakazky:
                    Result = "Výběr zakázky";
                    break;
                case ControllingValueType.Cinnosti:
                    Result = "Výběr činnosti";
                    break;
            }

            return Result;
        }

        private async Task ValueClick(string Zkratka)
        {
            await ResultAction.InvokeAsync(Zkratka);
        }

        private async Task CloseClick()
        {
            await ResultAction.InvokeAsync(null);
        }

        private async Task<bool> UpdateClick()
        {
            bool Result = false;

            BaseApplication.DownloadDataIsProgress = true;
            StateHasChanged();

            // If the API connection cannot be prepared, the method returns false before the table
            // is touched.
            if (!await MakeReadyForS3APIConnect(false))
            {
                BaseApplication.DownloadDataIsProgress = false;
                StateHasChanged();

                return Result;
            }

            try
            {
                using SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand();
                // Every row is first marked false so that, after the loop, only rows present in
                // this download carry true. Rows missing from the response keep false and are not
                // deleted here.
                cmd.CommandText = $"UPDATE {GetTableName()} SET UpdateFlag = @UpdateFlag";

                cmd.Parameters.AddWithValue("@UpdateFlag", false);

                await cmd.ExecuteNonQueryAsync();
            }
            catch (System.Exception ex)
            {
                ShowErrorMessage($"Při aktualizaci došlo k chybě. {ex.Message}");

                BaseApplication.DownloadDataIsProgress = false;
                StateHasChanged();
                return Result;
            }

            string entityName = string.Empty;

            // The entity name is used both as the GraphQL field and in the JSON path
            // data.{entityName}.items[*].
            switch (ValueType)
            {
                case ControllingValueType.Strediska:
                    entityName = "centres";
                    break;
                case ControllingValueType.Zakazky:
                    entityName = "jobOrders";
                    break;
                case ControllingValueType.Cinnosti:
                    entityName = "operations";
                    break;
            }

            IEnumerable<JToken> outRawItems;

            if (BaseApplication.DEMOVersion)
            {
                // DEMO VERSION TAKEN FROM LOCAL DEMO FILE 

                string demoFile = string.Empty;

                switch (ValueType)
                {
                    case ControllingValueType.Strediska:
                        demoFile = "DEMO_Strediska.txt";
                        break;
                    case ControllingValueType.Zakazky:
                        demoFile = "DEMO_Zakazky.txt";
                        break;
                    case ControllingValueType.Cinnosti:
                        demoFile = "DEMO_Cinnosti.txt";
                        break;
                }

                using Stream stream = await FileSystem.OpenAppPackageFileAsync(demoFile);
                using StreamReader reader = new StreamReader(stream);

                JObject tokenResult = JObject.Parse(await reader.ReadToEndAsync());

                // SelectTokens returns an empty sequence when the path is absent, so the loop
                // below then writes nothing.
                outRawItems = tokenResult.SelectTokens($"data.{entityName}.items[*]");

                await Task.Delay(1000);

            }
            else
            {
                // GET DATA FROM SERVER

                string graphQLQueryText = "{ #entityname#(where: { year: { gte: #yearfrom# } }, " +
                                           "order: { year: ASC }) { items { shortCut name } } }";

                graphQLQueryText = graphQLQueryText.Replace("#entityname#", entityName);
                // Only items from the previous year onward are requested: if the current year is
                // Y, the filter becomes year ≥ Y−1.
                graphQLQueryText = graphQLQueryText.Replace("#yearfrom#", (DateTime.Now.Year - 1).ToString());

                string graphQLResult = await BaseApplication.S3APIWorker.CallAPI(graphQLQueryText, BaseApplication.LoginInfo.LastAgendaID);

                // An empty or null response counts as failure, and the worker's own ErrorMessage
                // is appended to the shown text.
                if (string.IsNullOrEmpty(graphQLResult))
                {
                    ShowErrorMessage($"Při aktualizaci došlo k chybě (Empty result data query). {BaseApplication.S3APIWorker.ErrorMessage}");

                    BaseApplication.DownloadDataIsProgress = false;
                    StateHasChanged();
                    return Result;
                }

                try
                {
                    // Parsing sits inside try so that malformed server JSON is reported as a parse
                    // error and returns false.
                    JObject tokenResult = JObject.Parse(graphQLResult);

                    outRawItems = tokenResult.SelectTokens($"data.{entityName}.items[*]");
                }
                catch (System.Exception ex)
                {
                    ShowErrorMessage($"Při parsování dat došlo k chybě. {ex.Message}");

                    BaseApplication.DownloadDataIsProgress = false;
                    StateHasChanged();
                    return Result;
                }

            }

            // Each item is upserted by Zkratka: a lookup for its ID, then an INSERT or an UPDATE,
            // giving two commands per item.
            foreach (JToken outItem in outRawItems)
            {
                string Zkratka = BaseApplication.GetJTokenStringValue(outItem, "shortCut");

                int iD = 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    cmd.CommandText = $"SELECT ID FROM {GetTableName()} WHERE Zkratka = @Zkratka";

                    cmd.Parameters.AddWithValue("@Zkratka", Zkratka);

                    var obj = await cmd.ExecuteScalarAsync();

                    // ExecuteScalarAsync yields null when no row matches, so iD stays 0.
                    if (obj != null)
                    {
                        iD = Convert.ToInt32(obj.ToString());
                    }
                }

                // An ID of 0 means "not found", the same value the placeholder row uses, so a
                // stored row whose ID is 0 would be inserted again.
                bool IDisZero = iD == 0;

                using (SqliteCommand cmd = BaseApplication.AgendaConnection.CreateCommand())
                {
                    if (IDisZero)
                    {
                        cmd.CommandText = $"INSERT INTO {GetTableName()} (Zkratka, Nazev, UpdateFlag) " +
                                           "VALUES (@Zkratka, @Nazev, @UpdateFlag)";
                    }
                    else
                    {
                        cmd.CommandText = $"UPDATE {GetTableName()} SET Zkratka = @Zkratka, Nazev = @Nazev, " +
                                           "UpdateFlag = @UpdateFlag WHERE ID = @ID";
                    }

                    cmd.Parameters.AddWithValue("@Zkratka", Zkratka);
                    cmd.Parameters.AddWithValue("@Nazev", BaseApplication.GetJTokenStringValue(outItem, "name"));
                    // True marks the row as seen in this run, which is the counterpart of the
                    // reset before the download.
                    cmd.Parameters.AddWithValue("@UpdateFlag", true);

                    if (!IDisZero)
                    {
                        cmd.Parameters.AddWithValue("@ID", iD);
                    }

                    await cmd.ExecuteNonQueryAsync();
                }

            } //jtoken

            // Reloading rebuilds valueList with the placeholder first, so new or renamed entries
            // appear; its return value is not checked.
            await LoadFormValues();

            BaseApplication.DownloadDataIsProgress = false;
            StateHasChanged();

            // False is returned on every handled failure above, and true only after the reload.
            Result = true;
            return Result;
        }

        #endregion
    }
}
